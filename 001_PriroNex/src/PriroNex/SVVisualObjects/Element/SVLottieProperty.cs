/*
 * Keeps its own typed reference to the SVLottie it was built from, passed to the base too, and
 * clears it on disposal.
 */
using PriroNex.BaseClass;
using static PriroNex.BaseClass.Enumeratori;

namespace PriroNex
{
	public class SVLottieProperty : SVPanelProperty
	{
		SVLottie _SVLottie;
		public SVLottieProperty(SVLottie SVLottie) : base(SVLottie) =>
			_SVLottie = SVLottie;

		public override void Dispose()
		{
			_SVLottie = null;
			base.Dispose();
		}
	}
}
