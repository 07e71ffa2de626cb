/*
 * Models one scanned device, or a group of devices that takes its name and serial number from its
 * first member, as an entry in a selectable list. A leaf entry wraps a DeviceScanInfo. A group
 * entry holds child entries and passes SelectionChanged subscriptions on to them, so a handler
 * fires from the leaf whose IsSelected changed. ClearOtherSelection walks the tree and deselects
 * everything except one entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HandyControl.Tools.Extension;
using MvvmHelpers;
using RENVETRO.Services.Interfaces.Modbus.Dto;

namespace RENVETRO.Modules.Demo.Dto
{
    public sealed class DiscoveredDeviceInfo : ObservableObject
    {
        /// <summary>
        /// Only entries without children store handlers here. Groups never fill it, so setting a
        /// group's IsSelected raises nothing.
        /// </summary>
        private EventHandler _selectionChanged;
        private string _actualName;
        private bool _isSelected;
        private bool _isAlreadyAdded;
        private DeviceScanInfo _deviceScanInfo;
        private ObservableCollection<DiscoveredDeviceInfo> _subDeviceScanInfos;

        public event EventHandler? SelectionChanged
        {
            add
            {
                if (SubDeviceScanInfos == null)
                {
                    _selectionChanged += value;
                    return;
                }
                // Only the children present at subscription time get the handler, and nested
                // groups pass it on down to their leaves. Children added to the collection later
                // do not receive it.
                for (int i = 0; i < SubDeviceScanInfos.Count; ++i)
                {
                    SubDeviceScanInfos[i].SelectionChanged += value;
                }
            }
            remove
            {
                if (SubDeviceScanInfos == null)
                {
                    _selectionChanged -= value;
                    return;
                }
                for (int i = 0; i < SubDeviceScanInfos.Count; ++i)
                {
                    SubDeviceScanInfos[i].SelectionChanged -= value;
                }
            }
        }

        /// <summary>
        /// In a leaf SubDeviceScanInfos stays null, which makes the event accessors use the local
        /// handler field.
        /// </summary>
        public DiscoveredDeviceInfo(DeviceScanInfo deviceScanInfo, string serialNumber, string actualName)
        {
            DeviceScanInfo = deviceScanInfo;
            ActualName = actualName;
            SerialNumber = serialNumber;
        }

        public DiscoveredDeviceInfo(IList<DiscoveredDeviceInfo> deviceScanInfos)
        {
            if (deviceScanInfos.Count == 0)
            {
                throw new ArgumentException("deviceScanInfos cannot be empty");
            }
            // The items are copied into a new collection, so later changes to the caller's list
            // are not seen here. DeviceScanInfo stays null for a group.
            SubDeviceScanInfos = new ObservableCollection<DiscoveredDeviceInfo>(deviceScanInfos);
            ActualName = deviceScanInfos[0].ActualName;
            SerialNumber = deviceScanInfos[0].SerialNumber;
        }

        public string ActualName
        {
            get => _actualName;
            set => SetProperty(ref _actualName, value);
        }

        public DeviceScanInfo DeviceScanInfo
        {
            get => _deviceScanInfo;
            private set => SetProperty(ref _deviceScanInfo, value);
        }

        public ObservableCollection<DiscoveredDeviceInfo> SubDeviceScanInfos
        {
            get => _subDeviceScanInfos;
            private set => SetProperty(ref _subDeviceScanInfos, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same value
                // again raises no SelectionChanged.
                if (SetProperty(ref _isSelected, value))
                {
                    _selectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsAlreadyAdded
        {
            get => _isAlreadyAdded;
            set => SetProperty(ref _isAlreadyAdded, value);
        }

        public string SerialNumber { get;}

        public void ClearOtherSelection(DiscoveredDeviceInfo deviceToSkip)
        {
            // Returning here also stops the descent, so the skipped entry's own children keep
            // their state. For example, if group G has children A and B, G.ClearOtherSelection(A)
            // clears G and B and leaves A as it was.
            if (ReferenceEquals(this, deviceToSkip))
            {
                return;
            }
            IsSelected = false;
            SubDeviceScanInfos?.ForEach(deviceScanInfo => deviceScanInfo.ClearOtherSelection(deviceToSkip));
        }
    }
}
