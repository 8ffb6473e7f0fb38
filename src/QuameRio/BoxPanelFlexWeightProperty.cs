/*
 * Keeps a box panel item's flex weight, which comes either from a fixed number or from a live
 * equation, and reports when that weight changes. Set drops any earlier equation. An IEquation is
 * wrapped and flagged dirty so it is read later, while a double or int is sanitized and stored at
 * once, dirtying the host only on a real change. IfDirtyDoClean is the step that reads the
 * equation. Dispose releases the equation, and any later Set throws.
 */
using System;
using Zendazo;

namespace QuameRio {
    internal sealed class BoxPanelFlexWeightProperty : IDisposable {

        private EquationDirtyHelper _eq;
        private double _value;
        private bool _isSet;
        private bool _disposed;
        /// <summary>
        /// Set writes 1 or 0 here, and IfDirtyDoClean passes it by reference to the shared dirty
        /// helper.
        /// </summary>
        byte _isdirty;

        public bool IsSet {
            get {
                return _isSet;
            }
        }

        public double Value {
            get {
                return _value;
            }
        }

        public bool IfDirtyDoClean() {
            // If the helper reports nothing to clean, the cached weight stands and no change is
            // reported.
            if(!EquationDirtyHelperBase<IZendazoPropertyHost>.IfDirtyDoClean<IZendazoPropertyHost>(_eq, ref _isdirty)) {
                return false;
            }

            // With no equation, the flag came from a numeric Set that already stored its value, so
            // the flag itself counts as the change.
            if(_eq == null) {
                return true;
            }

            // A null equation result means no weight: IsSet becomes false and Value becomes 0.
            bool isSet = _eq.Equation.GetObjectValue() != null;
            double value = isSet ? Sanitize(_eq.Equation.GetNumberValue()) : 0;
            bool changed = _isSet != isSet || _value != value;
            _isSet = isSet;
            _value = value;
            return changed;
        }

        public void Set(IZendazoPropertyHost host, object value) {
            if(_disposed) {
                throw new ObjectDisposedException("BoxPanelFlexWeightProperty");
            }

            if(_eq != null) {
                _eq.Dispose();
                _eq = null;
            }

            if(value is IEquation) {
                _eq = new EquationDirtyHelper(host, (IEquation)value);
                _isdirty = 1;
                host.Dirty();
                return;
            }

            bool isSet = value != null;
            double number = 0;
            if(value is double) {
                number = Sanitize((double)value);
            } else if(value is int) {
                number = Sanitize((int)value);
            } else if(value != null) {
                throw new Exception("object passed is invalid: " + value.GetType().ToString());
            }
            // For example, setting 2 over an unset weight changes both fields and dirties the
            // host, while setting 2 again leaves _isdirty at 0.
            bool changed = _isSet != isSet || _value != number;
            _isSet = isSet;
            _value = number;
            _isdirty = (byte)(changed ? 1 : 0);
            if(changed) {
                host.Dirty();
            }
        }

        public void Dispose() {
            if(_disposed) {
                return;
            }
            _disposed = true;
            if(_eq != null) {
                _eq.Dispose();
                _eq = null;
            }
        }

        /// <summary>
        /// -1.5 or NaN gives 0, and 2.5 stays 2.5, so a weight can be set and still be 0.
        /// </summary>
        private static double Sanitize(double value) {
            if(double.IsNaN(value) || double.IsInfinity(value) || value <= 0) {
                return 0;
            }

            return value;
        }
    }
}
