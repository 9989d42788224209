using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Lanviro.Avalonia.Trayer.ViewModels;

namespace Lanviro.Avalonia.Trayer
{
    /// <summary>
    /// Any view model deriving from ViewModelBase is claimed.
    /// </summary>
    public class ViewLocator : IDataTemplate, ITemplate<object, Control>
    {
        /// <summary>
        /// Builds the view named after the view model, with "ViewModel" replaced by "View".
        /// </summary>
        public Control Build(object data)
        {
            var name = data.GetType().FullName.Replace("ViewModel", "View");
            var type = Type.GetType(name);
            return type != null ? (Control)Activator.CreateInstance(type) : new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object data)
        {
            return data is ViewModelBase;
        }
    }
}
