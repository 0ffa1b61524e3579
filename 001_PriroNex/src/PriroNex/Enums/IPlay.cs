using System;

namespace PriroNex
{
    interface IPlay
    {
        /// <summary>
        /// Clear controls
        /// </summary>
        void ClearControls();
        /// <summary>
        /// Cattura la finestra e trasmette tutto sul buffer videoBuffer.
        /// </summary>
        /// <param name="videoBuffer">Puntatore alla memoria della video card</param>
        void Capture(IntPtr videoBuffer);
    }
}
