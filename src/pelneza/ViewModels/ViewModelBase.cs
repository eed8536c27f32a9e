/*
 * Shared base that gives each view model ReactiveUI change notification through ReactiveObject.
 */
using ReactiveUI;

namespace pelneza.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
