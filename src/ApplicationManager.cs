/*
 * Returns the Android application context cast to the shared application view interface.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class ApplicationManager : IApplicationManager
{
    public IApplicationView Application => (IApplicationView)global::Android.App.Application.Context;
}
