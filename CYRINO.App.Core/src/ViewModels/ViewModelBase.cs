/*
 * Common ObservableObject base type for view models; it adds no members.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRINO.App.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
