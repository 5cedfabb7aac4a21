using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public static class FrameBinderExtensionMethods
{
    /// <summary>
    /// A null frame binds nothing.
    /// </summary>
    public static void BindFrame(this object view, object frame) => FrameBinder.Bind(view, frame);

    public static void UnbindFrame(this object view) => FrameBinder.Unbind(view);
}
