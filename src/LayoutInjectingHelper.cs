/*
 * Listens for UDP datagrams on the loopback address, each holding a layout name and XML separated
 * by '#'. It maps the name to an Android layout resource id and keeps the XML bytes under that id
 * in a concurrent map. The LayoutInjected event then fires, and callers can fetch the bytes with
 * TryGetInjectedLayoutSource.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Android.App;

namespace SolmeTix.Extended.Android {

    public static class LayoutInjectingHelper {

        private static ConcurrentDictionary<int, byte[]> _injectedLayouts;
        private static UdpClient _client;


        public static event Action<int> LayoutInjected;


        public static void RemoveInjection(int id) {
            _injectedLayouts?.TryRemove(id, out _);
        }


        /// <summary>
        /// Creates a new map, dropping earlier injections; InjectLayout needs this called first, as
        /// it writes to that map.
        /// </summary>
        public static void StartListening(int port = 10015) {
            _injectedLayouts = new ConcurrentDictionary<int, byte[]>();
            // Only datagrams sent from this device are received.
            _client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _client.BeginReceive(OnReceived, null);
        }

        private static void OnReceived(IAsyncResult result) {

            IPEndPoint remoteEndPoint = null;
            byte[] content = _client.EndReceive(result, ref remoteEndPoint);

            var resultString = Encoding.UTF8.GetString(content);
            var sepIndex = resultString.IndexOf('#');

            // For "Main#<x/>", sepIndex is 4, the name "Main" becomes "main", and only the bytes
            // after '#' are stored; datagrams without '#' are skipped.
            if(sepIndex != -1) {
                var name = resultString.Substring(0, sepIndex);
                var chars = resultString.ToCharArray();

                var id = Application.Context.Resources.GetIdentifier(name.ToLowerInvariant(), "layout", Application.Context.PackageName);
                // GetIdentifier returns 0 when no layout matches, and the receive is re-armed
                // before returning because each BeginReceive yields one datagram.
                if(id == 0) {
                    Log.Message($"Не удалось обнаружить идентификатор верстки для внедрения по имени {name}");
                    _client.BeginReceive(OnReceived, null);
                    return;
                }

                Log.Message("Внедренный ресурс:");
                Log.Message(resultString);

                InjectLayout(id, Encoding.UTF8.GetBytes(chars, sepIndex + 1, chars.Length - sepIndex - 1));
            }

            _client.BeginReceive(OnReceived, null);
        }


        public static void InjectLayout(int id, byte[] xmlSource) {
            // Replaces any earlier XML for the id; it is stored before the event so handlers can
            // already read it.
            _injectedLayouts[id] = xmlSource;
            LayoutInjected?.Invoke(id);
            Log.Message($"Новый ресурс верстки успешно внедрен по id {id}");
        }


        public static byte[] TryGetInjectedLayoutSource(int id) {
            // Null until StartListening has run.
            if(_injectedLayouts is null) {
                return null;
            }

            return _injectedLayouts.TryGetValue(id, out var source) ? source : null;
        }

    }

}
