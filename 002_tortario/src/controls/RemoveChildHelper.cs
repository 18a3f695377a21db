/*
 * Extension method that detaches a child from its parent, whatever kind of container holds it. It
 * tries Panel, Decorator, ContentPresenter and ContentControl in turn and stops at the first type
 * the parent matches. Single-child containers are cleared only when the child is their current
 * content, and any other parent type is left untouched.
 */
using System.Windows;
using System.Windows.Controls;


namespace tortario.controls
{
    public static class RemoveChildHelper
    {
        public static void RemoveChild(this DependencyObject parent, UIElement child)
        {

            var panel = parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(child);
                return;
            }

            var decorator = parent as Decorator;
            if (decorator != null)
            {
                if (decorator.Child == child)
                {
                    decorator.Child = null;
                }
                return;
            }

            var contentPresenter = parent as ContentPresenter;
            if (contentPresenter != null)
            {
                if (contentPresenter.Content == child)
                {
                    contentPresenter.Content = null;
                }
                return;
            }

            var contentControl = parent as ContentControl;
            if (contentControl != null)
            {
                if (contentControl.Content == child)
                {
                    contentControl.Content = null;
                }
                return;
            }
        }
    }
}
