/*
 * Contract for saving and loading text by file name, in plain and Async-named forms; only the load
 * returns a Task.
 */
using System.Threading.Tasks;

namespace norroRex
{
    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);
        string LoadText(string filename);
        void SaveTextAsync(string filename, string text);
        Task<string> LoadTextAsync(string filename);
    }
}
