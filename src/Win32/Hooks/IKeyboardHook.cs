namespace Brimerix.Win32.Hooks
{
    public interface IKeyboardHook
    {
        /// <summary>
        /// While set, the hooked keys are swallowed instead of passed on.
        /// </summary>
        bool BlockInput { get; set; }
    }
}
