namespace PriroNex
{
    public class SVPanel3DProperty : SVProperty
    {
        private SVPanel3D _SVPanel3D;

        public SVPanel3DProperty(SVPanel3D SVPanel3D)
            : base(SVPanel3D)
        {
            _SVPanel3D = SVPanel3D;
        }

        public override void Dispose()
        {
            _SVPanel3D = null;
            base.Dispose();
        }

        public double InternalWidth
        {
            get { return _SVPanel3D.InternalWidth; }
            set { _SVPanel3D.InternalWidth = value; }
        }

        public double InternalHeight
        {
            get { return _SVPanel3D.InternalHeight; }
            set { _SVPanel3D.InternalHeight = value; }
        }

        public LaneVisible LaneVisible
        {
            get { return _SVPanel3D.LaneVisible; }
            set { _SVPanel3D.LaneVisible = value; }
        }
    }
}
