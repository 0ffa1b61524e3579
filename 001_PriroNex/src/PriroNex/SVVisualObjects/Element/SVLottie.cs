/*
 * Hosts a Lottie animation whose layers are driven by the child controls held in Objects. The Set
 * and Reset methods first call GetContent and then, while holding the Objects lock, forward to the
 * animation only when the given control is one of the children. The SetText overload that takes a
 * layer name skips that check. Update queues a pass on the dispatcher thread that copies each
 * child's background image and text into the layer named by its LottieLayer. The Set, Reset and
 * Update methods return at once after disposal, and every animation call is skipped while
 * lottieAnimation is null.
 */
using PriroNex.BaseClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PriroNex.BaseClass.Enumeratori;
using static PriroNex.BaseClass.SVBaseControl;

namespace PriroNex
{
	public class SVLottie : SVPanel
	{
		#region Constructors
		public SVLottie()
		{
			// The title is taken from MultiLang by id 639, with "Lottie Object" passed alongside
			// it.
			Title = MultiLang.ml.ml_string(639, "Lottie Object");
		}
		#endregion Constructors

		public void SetImage(SVBaseControl control, SKImage image)
		{
			if (IsDisposed)
				return;

			//add temporary content
			GetContent();

			// Children are matched by reference. A control listed twice gets its image set twice,
			// and a control not in the list changes nothing.
			lock (Objects)
				for (int i = 0; i < Objects.Count; i++)
					if (Objects[i] == control)
						lottieAnimation?.SetImage(control.LottieLayer, image);
		}

		public void SetText(SVBaseControl control, string text, bool isTime, int timePrecision, int? resizeFontOnStringMode)
		{
			if (IsDisposed)
				return;

			//add temporary content
			GetContent();

			lock (Objects)
				for (int i = 0; i < Objects.Count; i++)
					if (Objects[i] == control)
						lottieAnimation?.SetText(control.LottieLayer, text, isTime, timePrecision, resizeFontOnStringMode);
		}

		/// <summary>
		/// Unlike the control-based overload, this writes to any named layer without checking
		/// Objects. It always passes isTime false and a precision of 0.
		/// </summary>
		public void SetText(string lottieLayer, string text, int? resizeFontOnStringMode)
		{
			if (IsDisposed)
				return;

			//add temporary content
			GetContent();

			lottieAnimation?.SetText(lottieLayer, text, false, 0, resizeFontOnStringMode);
		}

		/// <summary>
		/// The layer name comes from the caller, not from control.LottieLayer. The control only
		/// decides whether the reset happens at all.
		/// </summary>
		public void ResetImage(SVBaseControl control, string lottieLayer)
		{
			if (IsDisposed)
				return;

			//add temporary content
			GetContent();

			lock (Objects)
				for (int i = 0; i < Objects.Count; i++)
					if (Objects[i] == control)
						lottieAnimation?.ResetImage(lottieLayer);
		}

		public void ResetText(SVBaseControl control, string lottieLayer)
		{
			if (IsDisposed)
				return;

			//add temporary content
			GetContent();

			lock (Objects)
				for (int i = 0; i < Objects.Count; i++)
					if (Objects[i] == control)
						lottieAnimation?.ResetText(lottieLayer);
		}

		public override void Update()
		{
			if (IsDisposed)
				return;

			//here I need to go on disptacher thread because object update come from otherthreads
			Dispatcher.BeginInvoke(() =>
			{
				//add temporary content
				GetContent();

				lock (Objects)
					for (int i = 0; i < Objects.Count; i++)
					{
						var control = Objects[i];

						if (control is SVBaseControl)
							if (lottieAnimation != null)
							{
								//background control to image
								var lo = control as SVBaseControl;
								// Only an SKImage background is copied. Any other background
								// leaves the layer's image as it was.
								if ((control as SVBaseControl).Background is SKImage)
									lottieAnimation.SetImage(lo.LottieLayer, lo.Background as SKImage);

								//prendo il testo del canvas per il replace del testo
								//data
								bool isTime = control is SVDataControl && (control as SVDataControl).IsTime() || control is SVTimer;
								int timePrecision = control is SVDataControl ? (control as SVDataControl).GetTimePrecision() : control is SVTimer ? (control as SVTimer).GetTimePrecision() : 0;

								// Null means no font resizing. It gets a value only when the child
								// is an SVDataControl with ResizeFontOnString turned on.
								int? resizeMode = null;
								if (control is SVDataControl && (control as SVDataControl).ResizeFontOnString)
									resizeMode = (int)(control as SVDataControl).ResizeFontOnStringMode;

								lottieAnimation.SetText(lo.LottieLayer, lo.Text, isTime, timePrecision, resizeMode);
							}
					}
			});

			base.Update();
		}

		public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
		{
			// FindResource throws if the key is missing, and the as cast yields null if the
			// resource has another type.
			return Application.Current.FindResource("SVLottieItemTemplate") as HierarchicalDataTemplate;
		}

		#region Property section

		SVLottieProperty property = null;
		public override object GetProperty()
		{
			// The property wrapper is created on the first call, and the same instance is returned
			// on every later call.
			if (property == null)
				property = new SVLottieProperty(this);
			return property;
		}

		#endregion Property section

		#region Events section
		public override void SetEvents(ContentPresenter contentPresenter, SVTreeViewItem root, SVTreeViewItem treeViewItem, Action<SVUserControl, bool, SemaphoreSlim> playDestroyMethod, bool isPlayWindow, bool rootControl, bool fromFile)
		{
			// With no presenter, the base event wiring is skipped entirely.
			if (contentPresenter == null)
				return;
			base.SetEvents(contentPresenter, root, treeViewItem, playDestroyMethod, isPlayWindow, rootControl, fromFile);
		}

		public override void GetCommands(List<CommandIndex> commands)
		{
			base.GetCommands(commands);//this cause execution of SVControl implementation of this virtual method
		}

		public override bool ExecuteCommand(CommandIndex command, string value)
		{
			// Command handling is left entirely to the base implementation, with nothing specific
			// to Lottie.
			return base.ExecuteCommand(command, value);
		}
		#endregion Events section
	}
}
