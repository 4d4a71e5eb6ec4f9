using CommunityToolkit.Mvvm.ComponentModel;

namespace CalriTia.ViewModels
{
    /// <summary>
    /// Base of the view models that raise PropertyChanged by name.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
