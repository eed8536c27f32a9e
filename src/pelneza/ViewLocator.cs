using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using pelneza.ViewModels;

namespace pelneza
{
    /// <summary>
    /// Finds the view for a view model by name: pelneza.ViewModels.XViewModel shows as pelneza.Views.XView;
    /// other data (models) is left to the controls' own templates.
    /// </summary>
    public class ViewLocator : IDataTemplate
    {
        public Control Build(object data)
        {
            var name = data.GetType().FullName.Replace("ViewModel", "View");
            var type = Type.GetType(name);
            if (type != null)
            {
                return (Control)Activator.CreateInstance(type);
            }
            return new TextBlock { Text = "未找到: " + name };
        }

        public bool Match(object data)
        {
            return data is ViewModelBase && data.GetType().Name.EndsWith("ViewModel");
        }
    }
}
