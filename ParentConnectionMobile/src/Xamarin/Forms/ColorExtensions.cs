/*
 * Builds a six-digit uppercase hex string from the red, green and blue channels, each scaled from
 * 0–1 to 0–255; alpha is dropped.
 */
using System;
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public static class ColorExtensions
	{
		public static string ToHex(this Color color)
		{
			return Convert.ToInt32(color.R * 255).ToString("X2") + Convert.ToInt32(color.G * 255).ToString("X2") + Convert.ToInt32(color.B * 255).ToString("X2");
		}
	}
}
