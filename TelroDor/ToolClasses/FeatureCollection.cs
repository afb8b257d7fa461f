using System.Collections.ObjectModel;

namespace TelroDor.ToolClasses
{
    /// <summary>
    /// The features of a package; observable, so the bound tree view follows changes.
    /// </summary>
    public class FeatureCollection<T> : ObservableCollection<T>
    {
    }
}
