// Stand-in for the Owin package: Hangfire.Core's OWIN entry points name this type; nothing here calls them.
namespace Owin
{
    public interface IAppBuilder
    {
    }
}
