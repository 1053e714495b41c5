namespace Brimerix.Win32.Hooks
{
    public interface IMouseHook
    {
        /// <summary>
        /// While set, the hooked mouse input is swallowed instead of passed on.
        /// </summary>
        bool BlockInput { get; set; }
    }
}
