/*
 * Renders an IconView as a native ImageView showing the drawable named by Source, tinted with
 * Foreground. Attaching an element and changing either property all go through UpdateBitmap, which
 * rebuilds the drawable and triggers a remeasure. A flag set once in Dispose keeps later updates
 * away from the control.
 */
using Android.Content;
using Android.Graphics;
using Sidelines.Android.Renderers;
using Sidelines.App.Domain;
using Sidelines.App.Service;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using IconView = Sidelines.App.Domain.IconView;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;

[assembly: ExportRenderer(typeof(IconView), typeof(IconViewRenderer))]
namespace Sidelines.Android.Renderers
{
	public class IconViewRenderer : ViewRenderer<IconView, global::Android.Widget.ImageView>
	{
		private bool _isDisposed;
		private Context _ctx;

		public IconViewRenderer(Context context) : base(context)
		{
			_ctx = context;
			AutoPackage = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (_isDisposed)
			{
				return;
			}

			// Set first so that repeat calls return early and any later UpdateBitmap call does
			// nothing.
			_isDisposed = true;
			base.Dispose(disposing);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<IconView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement == null)
			{
				SetNativeControl(new global::Android.Widget.ImageView(Context));
			}

			UpdateBitmap(e.OldElement);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == IconView.SourceProperty.PropertyName)
			{
				UpdateBitmap();
			}
			else if (e.PropertyName == IconView.ForegroundProperty.PropertyName)
			{
				UpdateBitmap();
			}
		}

		private void UpdateBitmap(IconView previous = null)
		{
			try
			{
				if (!_isDisposed
				    && !string.IsNullOrWhiteSpace(Element.Source)
				    && _ctx != null)
				{
					// Mutate keeps the filter and alpha below from changing other uses of this
					// resource.
					var R = ResourceManager.GetDrawable(_ctx, Element.Source).Mutate();

					// Multiply and add both use Foreground, so black pixels become exactly that
					// color and lighter ones brighten, clamped per channel.
					R.SetColorFilter(
						new LightingColorFilter((int)Element.Foreground.ToAndroid(),
							(int)Element.Foreground.ToAndroid()));

					R.Alpha = Element.Foreground.ToAndroid().A;
					Control.SetImageDrawable(R);
					((IVisualElementController)Element).NativeSizeChanged();
				}
			}
			catch (Exception e)
			{
				// Errors are only logged, and only if the toolkit exists.
				if(AndroidHooks.App?.Toolkit != null)
					AndroidHooks.App.Toolkit.LogException(e);
			}
		}
	}
}
