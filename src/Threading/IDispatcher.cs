using System;
using System.Threading.Tasks;

namespace Brimerix.Threading
{
    public interface IDispatcher
    {
        bool HasThreadAccess { get; }
        Task InvokeAsync(Action action, bool handleError = true);
        Task InvokeAsync(Func<Task> action, bool handleError = true);
        Task<T> InvokeAsync<T>(Func<Task<T>> action, bool handleError = true);
        Task WaitForIdle();
        Task Quit();
        Task QuitSafely();
    }
}
