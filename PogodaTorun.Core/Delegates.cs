/*
 * Declares a nested delegate type for parameterless methods that return a Task.
 */
using System.Threading.Tasks;

namespace PogodaTorun.Core
{
    public static class Delegates
    {
        public delegate Task MetricDelegate();
    }
}
