/*
 * Carries the bytes of a received webcam image; the array reference is kept rather than copied, so
 * later changes to the array show through Bitmap.
 */
using System;

namespace PriroNex
{
    public class EventArgsWebcamImageReceived : EventArgs
    {
        private byte[] _bitmap;

        public EventArgsWebcamImageReceived(byte[] bitmap)
        {
            _bitmap = bitmap;
        }

        public byte[] Bitmap
        {
            get { return _bitmap; }
        }
    }
}
