using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Lanviro.Avalonia.Trayer.ViewModels;

namespace Lanviro.Avalonia.Trayer
{
    /// <summary>
    /// Only the Match half of the data template is defined here; any view model deriving from
    /// ViewModelBase is claimed.
    /// </summary>
    public class ViewLocator : IDataTemplate, ITemplate<object, IControl>
    {
        public bool Match(object data)
        {
            return data is ViewModelBase;
        }
    }
}
