/*
 * User message contract: Confirm takes button labels and asynchronously returns an int, while
 * Notify returns nothing.
 */
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public interface INotification{ 

        Task<int> Confirm(string title, string message, params string[] buttons);
        void Notify(string title, string message);
    }
}
