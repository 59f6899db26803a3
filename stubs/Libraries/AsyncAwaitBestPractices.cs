// Stand-in for AsyncAwaitBestPractices (not served by the registry): SafeFireAndForget awaits the
// task and reports a failure on standard error instead of crashing.
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        public static async void SafeFireAndForget(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[SafeFireAndForget] " + ex.Message);
            }
        }
    }
}
