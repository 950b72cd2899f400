using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseService.Entities;

namespace GALREVAN.BaseContact.Tests;

public class ResContactServiceTests : IDisposable
{
    private readonly TestHost _host = new();

    public void Dispose() => _host.Dispose();

    private ResContactEntity Save(string name, Action<ResContactEntity>? set = null)
    {
        var contact = new ResContactEntity { Name = name };
        set?.Invoke(contact);
        return _host.Run<IResContactService, ResContactEntity>(s => s.SaveAsync(TestHost.AppId, contact, TestHost.Actor));
    }

    [Fact]
    public void SavedContactIsFoundAgain()
    {
        var saved = Save("Ann", c => c.TelephonesObject = ["0901"]);

        var found = _host.Run<IResContactService, ResContactEntity>(s => s.FindAsync(TestHost.AppId, saved.Id));

        Assert.Equal("Ann", found.Name);
        Assert.Equal(["0901"], found.TelephonesObject!);
    }
}
