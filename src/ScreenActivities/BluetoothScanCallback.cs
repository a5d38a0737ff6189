/*
 * Adds each Bluetooth LE device a scan reports to the list adapter that BluetoothSelectActivity
 * keeps in a static field, so that activity must build the adapter before any scan results arrive.
 */
using Android.Bluetooth.LE;

namespace AndroidPrimeDeploy.ScreenActivities
{
    public class BluetoothScanCallback : ScanCallback
    {
        public override void OnScanResult([Android.Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            var deviceList = BluetoothSelectActivity.m_listAdapter;

            if (result.Device.Type == Android.Bluetooth.BluetoothDeviceType.Le)
            {
                if (result.Device.Name != null)
                {
                    // Devices are told apart by name, so two devices that share a name appear
                    // once.
                    if (!deviceList.Exists(result.Device.Name))
                        BluetoothSelectActivity.m_listAdapter.AddItem(result.Device);
                }
            }

            base.OnScanResult(callbackType, result);
        }

        public override void OnScanFailed([Android.Runtime.GeneratedEnum] ScanFailure errorCode)
        {
            base.OnScanFailed(errorCode);
        }
    }
}
