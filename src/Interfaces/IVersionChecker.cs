/*
 * Contract to fetch the store's app version string and open its store page.
 */
using System.Threading.Tasks;

namespace norroRex.Interfaces
{
    public interface IVersionChecker
    {
        Task<string> GetAppStoreAppVersion();

        void OpenAppOnAppStore();
    }
}
