/*
 * Delegate signatures shared by the application for callbacks that carry one value, such as a
 * bitmap, number, string, size, point, handle or status code, and for a few that return extra
 * results. They hold no state and only fix parameter and return types.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Obvoto.BaseClasses
{
    public delegate void BitmapDelegate(Bitmap bitmap);

    public delegate void BoolDelegate(bool value);

    public delegate List<HockeyStackFrame> CallStackCallback(string logModuleFilename, string logFaultOffset);

    public delegate void ControlDelegate(Control control);

    public delegate void DialogResultDelegate(DialogResult dialogResult);

    public delegate void DoubleDelegate(double value);

    public delegate void GetRectangleDelegate(out Rectangle rect);

    public delegate void HttpStatusDelegate(HttpStatusCode statusCode);

    public delegate void ImageDelegate(Image image);

    public delegate void IntDelegate(int value);

    /// <summary>
    /// The ref bool lets a handler pass a flag back to whoever invoked it.
    /// </summary>
    public delegate void IntPtrBoolRefDelegate(IntPtr intPtr, ref bool handleIngested);

    public delegate void IntPtrDelegate(IntPtr intPtr);

    /// <summary>
    /// Returns bool, unlike the standard KeyEventHandler, so a handler can report a result to the
    /// invoker.
    /// </summary>
    public delegate bool KeyEventHandlerEx(object sender, KeyEventArgs e);

    public delegate void LongDelegate(long value);

    public delegate bool MouseEventHandlerEx(object sender, MouseEventArgs e);

    public delegate void ObjectDelegate(object obj);

    public delegate void PointDelegate(Point point);

    /// <summary>
    /// Reports success as a bool and hands back a surface pointer through the out parameter.
    /// </summary>
    public delegate bool PresenterGetPreviewFrameDelegate(IntPtr overlay, out IntPtr surface);

    public delegate void PresenterReleasePreviewFrameDelegate(IntPtr overlay);

    public delegate void SizeDelegate(Size size);

    public delegate void StringCollectionDelegate(StringCollection strings);

    public delegate void StringDelegate(string value);

    public delegate void ULongDelegate(ulong value);
}
