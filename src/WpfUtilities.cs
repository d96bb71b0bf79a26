/*
 * Forces pending rendering of an element by synchronously invoking an empty delegate at Render
 * priority, so log changes appear while work continues.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace VideoDownloader
{
	public static class WpfUtilities
	{
		public static void Refresh(this UIElement uiElement)
		{
			if (uiElement.Dispatcher != null)
			{
				uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
			}
		}

		private static readonly Action EmptyDelegate = delegate { };
	}
}
