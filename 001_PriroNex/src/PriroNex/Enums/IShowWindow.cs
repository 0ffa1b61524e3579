using System.Windows;

namespace PriroNex
{
    /// <summary>
    /// Identfica la finestra di anteprima che contiene il layer e gli elementi grafici
    /// </summary>
    interface IShowWindow
    {
        FrameworkElement GetSelectedElement();
        double GetWidth();
        double GetHeight();
    }
}
