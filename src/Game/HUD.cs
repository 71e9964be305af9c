/*
 * Drives the connection and start UI and draws a debug overlay of buddy stats and the current
 * build order. The connect button forwards the typed address text through connectButtonClick.
 * BaseState and Buddies are set from outside and read on each OnGUI pass.
 */
using System;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Elbevo.Game
{
    public class HUD : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField ipPort;

        [SerializeField]
        private Button startButton;

        [SerializeField]
        private Button connectButton;

        [SerializeField]
        private GameObject pickDeviceText;

        [SerializeField]
        public UnityEvent<string> connectButtonClick;

        public BaseState BaseState { get; set; }
        public BuddyState[] Buddies { get; set; }

        private void Awake()
        {
            // Paired with the removal in OnDestroy so the button holds no listener to a destroyed
            // HUD.
            connectButton.onClick.AddListener(OnClickConnectButton);
        }

        private void OnDestroy()
        {
            connectButton.onClick.RemoveListener(OnClickConnectButton);
        }

        public void SwitchToStartButton()
        {
            startButton.gameObject.SetActive(true);
            connectButton.gameObject.SetActive(false);
            ipPort.gameObject.SetActive(false);
        }

        public void HideDebugUi()
        {
            ShowInputDeviceText(false);
            ipPort.gameObject.SetActive(false);
            connectButton.gameObject.SetActive(false);
            startButton.gameObject.SetActive(false);
        }

        public void ShowIpPortInput(bool value)
        {
            ipPort.gameObject.SetActive(value);
            connectButton.gameObject.SetActive(value);
            // The start button is shown exactly when the address input is hidden, and vice versa.
            startButton.gameObject.SetActive(!value);
        }

        public void ShowStartButton(bool value)
        {
            startButton.gameObject.SetActive(value);
        }

        public void ShowInputDeviceText(bool value)
        {
            pickDeviceText.SetActive(value);
        }

        private void OnClickConnectButton()
        {
            // Passes the raw field text; no parsing into address and port happens here.
            connectButtonClick?.Invoke(ipPort.text);
        }

        private void OnGUI()
        {
            if (Buddies == null) return;
            for (int i = 0; i < Buddies.Length; i++)
            {
                BuddyState buddyState = Buddies[i];
                // Entries with id 0 are skipped but keep their row, since y uses i: the buddy at
                // index 2 draws at y 50 even if index 1 is empty.
                if (buddyState._id == 0) continue;
                GUI.Label(new Rect(10, 10 + i * 20, 300, 20),
                    $"Health: {buddyState._health:000}, Ammo: {buddyState._ammo:000}, {buddyState._weaponType}"
                    + (BaseState._activeBuddyIndex == i ? "<-" : ""));
            }

            // With four buddies the rows end at y 70, so the separator at 90 and the order line at
            // 110 sit just below.
            if (Buddies.Length <= 0) return;
            GUI.Label(new Rect(10, 90, 300, 20), "-------------------");
            GUI.Label(new Rect(10, 110, 300, 20), EnumToText(BaseState._boxOrderType));
        }

        private string EnumToText(BoxBuildType boxBuildType)
        {
            switch (boxBuildType)
            {
                case BoxBuildType.None:
                    return "Kein Bauauftrag";
                case BoxBuildType.Pistol:
                    return "Pistole";
                case BoxBuildType.Granade:
                    return "Granade";
                case BoxBuildType.Buddy:
                    return "Buddy";
                case BoxBuildType.Bazooka:
                    return "Bazooka";
                case BoxBuildType.SuperBuddy:
                    return "Superbuddy";
                case BoxBuildType.Tank:
                    return "Panzer";
                default:
                    // Any value not listed above throws, which would fail the OnGUI pass.
                    throw new ArgumentOutOfRangeException(nameof(boxBuildType), boxBuildType, null);
            }
        }
    }
}
