// Stand-in for the native engine's Direct3D10 effect (compiled HLSL): it hands out one variable
// object per name and each variable keeps the value last set on it; no shader runs.
using System;
using System.Collections.Generic;

namespace Quarovan.WPFLibCore
{
    #region CD3D10Effect
    public class CD3D10Effect : IDisposable
    {
        private readonly Dictionary<string, object> m_vars = new Dictionary<string, object>();
        private byte[] m_data;

        /// <summary>
        /// The compiled effect is kept, not compiled for a device.
        /// </summary>
        public void CreateEffect(byte[] data)
        {
            m_data = data;
        }

        private T GetVar<T>(string name) where T : new()
        {
            object var;
            // Any name yields a variable, made on first request and reused after that; a Direct3D
            // 10 effect instead gives an invalid variable for a name it does not declare.
            if (!m_vars.TryGetValue(name, out var))
            {
                var = new T();
                m_vars[name] = var;
            }
            return (T)var;
        }

        public CD3D10EffectScalarVar GetScalarValueVar(string name)
        {
            return GetVar<CD3D10EffectScalarVar>(name);
        }

        public CD3D10EffectScalarArrayVar GetScalarValueArrayVar(string name)
        {
            return GetVar<CD3D10EffectScalarArrayVar>(name);
        }

        public CD3D10EffectVectorVar GetVectorValueVar(string name)
        {
            return GetVar<CD3D10EffectVectorVar>(name);
        }

        public CD3D10EffectResourceVar GetResourceVar(string name)
        {
            return GetVar<CD3D10EffectResourceVar>(name);
        }

        public CD3D10EffectTechnique GetTechnique(string name)
        {
            return GetVar<CD3D10EffectTechnique>(name);
        }

        public void Dispose()
        {
            m_vars.Clear();
        }
    }
    #endregion

    #region effect variables
    public partial class CD3D10EffectScalarVar
    {
        public double Value { get; private set; }

        public void Set(double value)
        {
            Value = value;
        }
    }

    public partial class CD3D10EffectScalarArrayVar
    {
        public double[] Value { get; private set; }

        public void Set(double[] value)
        {
            Value = value;
        }
    }

    public partial class CD3D10EffectVectorVar
    {
        public double[] Value { get; private set; }

        public void Set(double[] value)
        {
            Value = value;
        }
    }

    public partial class CD3D10EffectResourceVar
    {
        public object Value { get; private set; }

        public void Set(DesignTexture value)
        {
            Value = value;
        }

        public void SetTexture1D(DesignTexture1D value)
        {
            Value = value;
        }
    }
    #endregion
}
