/*
 * Lists the Bluetooth devices a scan found, one name per row through ListRow.Show, in the order
 * they were added. Exists lets a caller skip a device whose name is already listed before AddItem
 * appends it and redraws the list.
 */
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Views;
using Android.Widget;

namespace AndroidPrimeDeploy.Adapters
{
    // the IR comms modules a scan found
    public class ScannedDevicesAdapter : BaseAdapter<BluetoothDevice>
    {
        readonly Android.App.Activity context;
        readonly List<BluetoothDevice> Devices;

        public ScannedDevicesAdapter(Android.App.Activity c, List<BluetoothDevice> devices)
        {
            context = c;
            Devices = devices;
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so they do not stay with a device if the list changes.
            return position;
        }

        public override BluetoothDevice this[int position]
        {
            get { return Devices[position]; }
        }

        public override int Count
        {
            get { return Devices.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return ListRow.Show(context, convertView, Devices[position].Name);
        }

        public bool Exists(string name)
        {
            // Matching is by Name, not Address. Two devices sharing a name count as one, and a
            // device with a null name matches any other device with a null name.
            return Devices.Exists(p => p.Name == name);
        }

        public void AddItem(BluetoothDevice device)
        {
            Devices.Add(device);
            // A whole data set refresh follows each single add.
            NotifyDataSetChanged();
        }
    }
}
