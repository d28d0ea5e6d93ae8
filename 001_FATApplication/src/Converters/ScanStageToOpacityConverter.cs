/*
 * Shows a status indicator for only one scan state. The string parameter names a state, and the
 * converter returns 1.0 when the bound ScanStatus equals a ScanStatus built for that state, else
 * 0.0. A parameter matching none of the five names always gives 0.0.
 */
using System;
using System.Windows;
using System.Windows.Data;
using FAT.Application.Models;

namespace FAT.Application.Converters
{
    public class ScanStageToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var scanStatus = (ScanStatus)value;
            // The parameter cast throws for a non-string value, while a null parameter passes the
            // cast and falls through to 0.0.
            var str = (string)parameter;

            if (str == "OperationCompleted")
            {
                // Each check builds a new ScanStatus, so the match relies on ScanStatus.Equals
                // comparing values rather than references.
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Completed)))
                {
                    return 1.0;
                }
                return 0.0;
            }
            if (str == "OperationFailed")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Failed)))
                {
                    return 1.0;
                }
                return 0.0;
            }
            if (str == "OperationCanceled")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Canceled)))
                {
                    return 1.0;
                }
                return 0.0;
            }
            if (str == "Offline")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Offline)))
                {
                    return 1.0;
                }
                return 0.0;
            }
            if (str == "InProgress")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.InProgress)))
                {
                    return 1.0;
                }
                return 0.0;
            }
            // Any other parameter text hides the indicator.
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
