/*
 * Contract for receiving the result of an Android runtime permission request.
 */
using Android.Content.PM;
using Android.Runtime;

namespace SolmeTix.Extended.Android.Services;

public interface IAndroidPermissionHandler
{
    void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults);
}
