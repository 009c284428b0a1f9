/*
 * Wraps a native UI text object by id. Each property setter stores the value and sends it to the
 * native side at once, so the getter returns what was last set. Alignment flags are bits of one
 * format value, switched on and off by the write-only boolean properties through Format. Disposal
 * moves itself onto the game window's UI thread when called from another thread, then releases the
 * native object once.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

using Game.Engine;
using Game.Math;

namespace Game.Interface
{
	public class UiText
	{
		[DllImport("Rendering.dll", EntryPoint="CreateUiText")]
		extern static int CreateUiText();

		[DllImport("Rendering.dll", EntryPoint="ReleaseUiText")]
		extern static void ReleaseUiText(int objId);

		[DllImport("Rendering.dll", EntryPoint="SetUiTextData", CharSet=CharSet.Unicode)]
		extern static void SetUiTextData(int objId, string text);

		[DllImport("Rendering.dll", EntryPoint="SetUiTextRect")]
		extern static void SetUiTextRect(int objId, ref Rectangle pos);

		[DllImport("Rendering.dll", EntryPoint="SetUiTextFormat")]
		extern static void SetUiTextFormat(int objId, int format);

		[DllImport("Rendering.dll", EntryPoint="SetUiTextColor")]
		extern static void SetUiTextColor(int objId, ref Vector4 col);

		[DllImport("Rendering.dll", EntryPoint="SetUiTextFont", CharSet = CharSet.Unicode)]
		extern static void SetUiTextFont(int objId, string name, float size, bool bold);

		[DllImport("Rendering.dll", EntryPoint="SetEngineRenderDebugInfo")]
		extern public static void SetEngineRenderDebugInfo(bool render);

		/// <summary>
		/// Bit flags combined in Format; for example, centered both horizontally and vertically is
		/// 1 | 4 = 5.
		/// </summary>
		const int DT_CENTER = 1;
		const int DT_RIGHT = 2;
		const int DT_VCENTER = 4;
		const int DT_BOTTOM = 8;

		int objId;
		public int Id{ get { return objId; } }
		/// <summary>
		/// These defaults stay local; the native object learns of them only when the matching
		/// property is set.
		/// </summary>
		System.Drawing.Color _Color = Color.White;
		Rectangle _Rectangle = Rectangle.Empty;
		int _Format;
		string _Text = string.Empty;
		FontHolder _Font = new FontHolder("Arial", 10, false);
		bool isDisposed = false;

		public UiText()
		{
			this.objId = CreateUiText();
		}

		~UiText()
		{
			Dispose();
		}

		public Color Color
		{
			get { return _Color; }
			set
			{
				_Color = value;
				// Converts 0-255 channels to 0-1 floats; for example, an R of 255 becomes 1.0 and
				// 128 becomes about 0.502.
				Vector4 col = new Vector4(Color.R / 255.0f, Color.G / 255.0f, Color.B / 255.0f, Color.A / 255.0f);
				SetUiTextColor(Id, ref col);
			}
		}

		public Rectangle Rectangle
		{
			get { return _Rectangle; }
			set
			{
				_Rectangle = value;
				// Passes the stored field by ref, so the native call reads the cached copy.
				SetUiTextRect(Id, ref _Rectangle);
			}
		}

		public int Format
		{
			get { return _Format; }
			set
			{
				_Format = value;
				SetUiTextFormat(Id, Format);
			}
		}

		public bool IsBottomAligned
		{
			set
			{
				// Goes through Format, so each toggle also sends the whole format value to the
				// native side again.
				if (value)
					Format |= DT_BOTTOM;
				else
					Format &= ~DT_BOTTOM;
			}
		}

		public bool IsVCentered
		{
			set
			{
				if (value)
					Format |= DT_VCENTER;
				else
					Format &= ~DT_VCENTER;
			}
		}

		public bool IsHCentered
		{
			set
			{
				if (value)
					Format |= DT_CENTER;
				else
					Format &= ~DT_CENTER;
			}
		}

		public bool IsRightAligned
		{
			set
			{
				if (value)
					Format |= DT_RIGHT;
				else
					Format &= ~DT_RIGHT;
			}
		}

		public string Text
		{
			get { return _Text; }
			set
			{
				_Text = value;
				SetUiTextData(Id, Text);
			}
		}

		public FontHolder Font
		{
			get { return _Font; }
			set
			{
				_Font = value;
				SetUiTextFont(Id, Font.Name, Font.Size, Font.Bold);
			}
		}

		public void Dispose()
		{
			// From a non-UI thread the call is queued on the window thread and returns at once. If
			// the window handle does not exist yet, it falls through and releases on the current
			// thread.
			if (GameEngineWindow.Instance.InvokeRequired && GameEngineWindow.Instance.IsHandleCreated)
			{
				GameEngineWindow.Instance.BeginInvoke(new Action(Dispose));
				return;
			}

			lock (this)
			{
				if (isDisposed)
					return;

				ReleaseUiText(objId);

				isDisposed = true;
			}
		}

		public struct FontHolder
		{
			public string Name;
			public float Size;
			public bool Bold;

			public FontHolder(string name, float size, bool bold)
			{
				Name = name;
				Size = size;
				Bold = bold;
			}
		}
	}
}
