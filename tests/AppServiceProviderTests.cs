/*
 * Checks AppServiceProvider's contract: AddService refuses an object that is not of the given
 * type, GetService returns that same instance, and a removed type throws KeyNotFoundException
 * instead of giving null.
 */
namespace Bounce.Tests;

public class AppServiceProviderTests
{
    [Fact]
    public void Refuses_a_wrong_type_returns_a_registered_service_and_forgets_a_removed_one()
    {
        var provider = new AppServiceProvider();
        var service = new List<int>();

        // A List<int> is no string, so this add must throw.
        Assert.Throws<ArgumentException>(() => provider.AddService(typeof(string), service));
        provider.AddService(typeof(IList<int>), service);
        Assert.Same(service, provider.GetService(typeof(IList<int>)));

        provider.RemoveService(typeof(IList<int>));
        Assert.Throws<KeyNotFoundException>(() => provider.GetService(typeof(IList<int>)));
    }
}
