/*
 * Declares showing a modal window for a view model, optionally with a callback typed to it.
 */
using System;

namespace Garsalin.Xrm.Silverlight
{
    public interface IModalDialogService
    {
        void ShowDialog<TViewModel>(IModalWindow view, TViewModel viewModel, Action<TViewModel> onDialogClose);

        void ShowDialog<TDialogViewModel>(IModalWindow view, TDialogViewModel viewModel);
    }
}
