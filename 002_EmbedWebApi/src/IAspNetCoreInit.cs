/*
 * Contract for starting a web host through a single parameterless Init call.
 */
namespace Embed.WebApi
{
    public interface IAspNetCoreInit
    {
        void Init();
    }
}
