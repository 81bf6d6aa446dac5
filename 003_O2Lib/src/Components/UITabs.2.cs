using System.Windows;
using FrozenLib.NameResolution;

namespace O2Lib.Components
{
    /// <summary>
    /// A tab that carries a text label for display.
    /// </summary>
    public interface IUITab : ITab
    {
        string Label { get; }
    }

    /// <summary>
    /// IUITabを実装するTabクラス用のUITabs
    /// </summary>
    /// <typeparam name="TTab">タブの型。IUITabを実装しなければならない。</typeparam>
    public abstract class UITabs<TTab> : Tabs<TTab>
        where TTab : Tab, IUITab
    {
    }
}
