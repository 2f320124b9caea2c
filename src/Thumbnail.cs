/*
 * Holds the thumbnail state for one link: the source URL, the thumbnail URL in its original and
 * current forms, the WPF Image, its backing stream and its size.
 */
using System;
using System.IO;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;

namespace PeldeVia
{
	public class UrlInfo
	{
		public Uri Original { get; set; }

		public Uri Current { get; set; }
	}

	public class ThumbnailInfo
	{
		public bool IsShow { get; set; }

		public Uri OriginalUrl { get; set; }

		public UrlInfo ThumbnailUrl { get; set; }

		public Image ThumbnailImage { get; set; }

		public MemoryStream ThumbnailSource { get; set; }

		public Size OriginalSize { get; set; }

		/// <summary>
		/// Both references are null-checked and then nulled, so repeat calls do nothing more. The
		/// URLs and OriginalSize are kept.
		/// </summary>
		public void Clear()
		{
			if (ThumbnailImage != null)
			{
				ThumbnailImage.Tag = null;
			}

			ThumbnailImage = null;

			if (ThumbnailSource != null)
			{
				ThumbnailSource.Close();
			}

			ThumbnailSource = null;
			IsShow = false;
		}
	}
}
