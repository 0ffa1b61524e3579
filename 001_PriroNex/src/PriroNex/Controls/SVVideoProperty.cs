namespace PriroNex
{
    public class SVVideoProperty : SVProperty
    {
        private SVVideo _SVVideo;

        public SVVideoProperty(SVVideo SVVideo)
            : base(SVVideo)
        {
            _SVVideo = SVVideo;
        }

        public string FileName
        {
            get { return _SVVideo.FileName; }
            set { _SVVideo.FileName = value; }
        }

        public int RefreshTime
        {
            get { return _SVVideo.RefreshTime; }
            set { _SVVideo.RefreshTime = value; }
        }

        public bool VideoContinuos
        {
            get { return _SVVideo.VideoContinuos; }
            set { _SVVideo.VideoContinuos = value; }
        }

        public override void Dispose()
        {
            _SVVideo = null;
            base.Dispose();
        }
    }
}
