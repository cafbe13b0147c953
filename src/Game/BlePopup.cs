/*
 * Lists the Bluetooth LE peripherals found by a scan in a scrolling popup, and starts a connection
 * when one is picked. Open either shows the connected device alone or clears the selection and
 * scans. CheckAllDevices sets UpdateAllDevices as the scan-done callback, and that callback
 * rebuilds one DeviceLine row per device, each wired back to SelectLine with its index.
 * _ble_device_selected is the shared state: SelectLine sets it, and Open or the disconnection
 * handler clears it. While a scan runs, the scan and close buttons are disabled and a waiting
 * circle shows.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SimpleJSON;
using UnityEngine.UI;

namespace Game
{
    public class BlePopup : SimplePopup
    {

        public static BlePopup s_current;
        public GameObject _cnt;
        public Button _btn_disconnect;
        private RectTransform _rt_content;
        /// <summary>
        /// The device picked in SelectLine. It stays set while connected so Open can show it alone,
        /// and it is cleared by Open when not connected or by OnEffectivlyDisconnected.
        /// </summary>
        private BLE.DeviceINFO _ble_device_selected;
        private Animator _anim_popup;

        [SerializeField] private Button disconnect_b, scan_b, close_b;
        [SerializeField] private GameObject buttonDisconnectActive, buttonScanActive, buttonCloseActive, circleWaiting;

        /// <summary>
        /// The device list read from the manager when a scan finishes. SelectLine indexes into it,
        /// so row indices must follow its order.
        /// </summary>
        private List<BLE.DeviceINFO> _info_ble_devices = new List<BLE.DeviceINFO>();
        /// <summary>
        /// Starts at 116, but AddContentLine overwrites it with the prefab's real height.
        /// UpdateAllDevices sizes the content before adding rows, so it uses 116 the first time and
        /// the cached height after that.
        /// </summary>
        private float height_line = 116;

        // Use this for initialization
        void Awake()
        {
            _rt_content = _cnt.transform.GetComponent<RectTransform>();
            // Removing before adding keeps one subscription per handler if Awake runs again. Both
            // handlers run on the same disconnection event.
            BLE.ManagerDeviceBLE.onDisconnectionDone -= OnFailedConnection;
            BLE.ManagerDeviceBLE.onDisconnectionDone += OnFailedConnection;

            BLE.ManagerDeviceBLE.onDisconnectionDone -= OnEffectivlyDisconnected;
            BLE.ManagerDeviceBLE.onDisconnectionDone += OnEffectivlyDisconnected;
        }

        public void Open()
        {
            ClearContent();
            if (_ble_device_selected != null && RobotControllerBLE.isConnected())
            {
                // Advertising data is stored base64-encoded; it is decoded to bytes and then to
                // text for the row label.
                string advertising = BLE.ManagerDeviceBLE.BytesToString(Convert.FromBase64String(_ble_device_selected.advertising));
                AddContentLine(advertising, 0, true);

                SetScanBtn(false);
                circleWaiting.SetActive(false);
                buttonDisconnectActive.SetActive(true);
            }
            else
            {
                // Not connected: drop any old selection, switch the main BLE indicator off and
                // start a fresh scan.
                _ble_device_selected = null;
                GUI_Main_Base.singleton().BLESwitch(false);
                CheckAllDevices();
                buttonDisconnectActive.SetActive(false);
            }
        }

        public void Scan()
        {
            // When canScan is false, a question popup appears, yet the scan below still starts.
            if (!GUI_Main_Base.singleton().canScan) {
                SystemPopup.OpenQuestionPopUp("CONNESSIONE", "Attendere la completa disconnessione del robot!", EmptyResponse);
            }
            CheckAllDevices();
        }

        private void CheckAllDevices() {
            SetScanBtn(false);
            SetCloseBtn(false);
            // Plain assignment replaces any earlier scan-done handler rather than adding to it.
            BLE.ManagerDeviceBLE.onPeripheralScanDone = UpdateAllDevices;
            BLE.ManagerDeviceBLE.onDisconnectionDone -= OnFailedConnection;
            BLE.ManagerDeviceBLE.onDisconnectionDone += OnFailedConnection;
            BLE.ManagerDeviceBLE.singleton().StartScan();
        }

        public void UpdateAllDevices()
        {
            SetScanBtn(true);
            SetCloseBtn(true);
            _info_ble_devices = BLE.ManagerDeviceBLE.singleton().devices;

            ClearContent();
            // Content height is rows times row height, e.g. 3 devices × 116 = 348.
            float h = _info_ble_devices.Count * height_line;
            Vector2 size_n = new Vector2(_rt_content.sizeDelta.x, h);
            _cnt.transform.GetComponent<RectTransform>().localPosition = Vector3.zero;
            _cnt.transform.GetComponent<RectTransform>().sizeDelta = size_n;
            for (int i = 0; i < _info_ble_devices.Count; i++)
            {
                // The row whose address matches the selected device gets the connected icon.
                bool isConnected = _ble_device_selected != null && _ble_device_selected.address == _info_ble_devices[i].address;
                Debug.Log(_info_ble_devices[i].advertising);
                string advertising = BLE.ManagerDeviceBLE.BytesToString(Convert.FromBase64String(_info_ble_devices[i].advertising));
                Debug.Log(advertising);
                AddContentLine(advertising, i, isConnected);
            }

            float newY = _cnt.transform.GetComponent<RectTransform>().sizeDelta.y;
            // Moves the content down by its own height, e.g. a height of 348 puts localPosition.y
            // at -348.
            _cnt.transform.localPosition = new Vector3(0, -newY, 0);
        }

        public void SelectLine(int n_line)
        {
            // n_line is the index that AddContentLine stored in the row.
            _ble_device_selected = _info_ble_devices[n_line];
            GUI_Main_Base.singleton().BLESwitch(true);
            Debug.Log("Connecting to: " + _ble_device_selected.address);
            BLE.ManagerDeviceBLE.singleton().Connect(_ble_device_selected.address);
            GUI_Main_Base.singleton().WaitForConnection();
            // The popup closes right after the connect request; GUI_Main_Base handles the wait for
            // the result.
            ClosedPopUp();
        }

        public void DisconnectDevice()
        {
            // Needs a selected device; with none, reading address throws.
            BLE.ManagerDeviceBLE.singleton().disconnect(_ble_device_selected.address);
        }

        public void Close()
        {
            GUI_Main_Base.singleton().ble_popup_active = true;
            ClosedPopUp();
        }

        private void AddContentLine(string address, int i, bool isConnected)
        {
            GameObject line =
                Instantiate(Resources.Load("Prefabs/single_device_line", typeof(GameObject))) as GameObject;
            line.transform.parent = _cnt.transform;
            line.transform.localScale = Vector3.one;

            // Caches the prefab's real height so later sizing and row positions use it.
            height_line = line.transform.GetComponent<RectTransform>().sizeDelta.y;
            line.transform.localPosition = new Vector3(0, -height_line * i, 0);

            RectTransform rt = line.GetComponent<RectTransform>();
            // Anchors stretch the row across the top edge. Row i spans offsets -(i+1)h to -ih,
            // e.g. h=116 and i=2 give -348 to -232.
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(1, 1);
            Vector2 origMin = new Vector2(0, -height_line * i - height_line);
            rt.offsetMin = origMin;
            Vector2 origMax = origMin + new Vector2(0, height_line);
            rt.offsetMax = origMax;

            // SelectLine is passed as the row's callback, so a tap reports this row's index i.
            line.transform.GetComponent<DeviceLine>().SetupLine(address, i, new DeviceLine.ResponseSelectLine(SelectLine), isConnected);

        }

        private void ClearContent()
        {
            // Destroys each existing row before the list is rebuilt.
            foreach (Transform child in _cnt.transform)
            {
                GameObject.DestroyObject(child.gameObject);
            }
        }

        private void SetDisconenctBtn(bool state)
        {
            buttonDisconnectActive.SetActive(state);
            disconnect_b.interactable = state;
        }

        private void SetScanBtn(bool state)
        {
            buttonScanActive.SetActive(state);
            // The waiting circle is the inverse of the scan button, so it shows while scanning.
            circleWaiting.SetActive(!state);
            scan_b.interactable = state;
        }

        private void SetCloseBtn(bool state)
        {
            buttonCloseActive.SetActive(state);
            close_b.interactable = state;
        }

        /// <summary>
        /// Subscribed to the disconnection event, so any disconnection sets connectionFailed.
        /// </summary>
        public void OnFailedConnection(BLE.DeviceBLE ble)
        {
            GUI_Main_Base.singleton().connectionFailed = true;
        }

        /// <summary>
        /// Resets the popup after a disconnection: indicator off, selection and rows cleared,
        /// scanning allowed again.
        /// </summary>
        public void OnEffectivlyDisconnected(BLE.DeviceBLE ble) {
            GUI_Main_Base.singleton().BLESwitch(false);
            buttonDisconnectActive.SetActive(false);
            _ble_device_selected = null;
            ClearContent();
            SetScanBtn(true);
            GUI_Main_Base.singleton().canScan = true;
        }

        /// <summary>
        /// Response handler for the popup shown in Scan; it only logs on OK.
        /// </summary>
        public void EmptyResponse(RESPONSE_POPUP rp) {
            if (rp == RESPONSE_POPUP.OK)
            {
                Debug.Log("OK!!");
            }
        }

    } // class
} // namespace 
