/*
 * Plain record of one access point: its name, its system network id, and a Selected flag marking
 * the connected one.
 */
using System;
using Android.Net.Wifi;
using Java.Lang;

namespace PhotoTransfer
{
    public class WifiAccessPoint : Java.Lang.Object
    {
        public string Name { get; set; }
        public int NetworkId { get; set; }

        public bool Selected { get; set; }

        public WifiAccessPoint(string name, int networkId, bool selected)
        {
            Name = name;
            NetworkId = networkId;
            Selected = selected;
        }
    }
}
