/*
 * Declares message box display, optionally returning which of the offered buttons was chosen.
 */
namespace Garsalin.Xrm.Silverlight
{
    public interface IMessageBoxService
    {
        GenericMessageBoxResult Show(string message, string caption, GenericMessageBoxButton buttons);

        void Show(string message, string caption);
    }
}
