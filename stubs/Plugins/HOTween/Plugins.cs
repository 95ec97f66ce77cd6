// Stand-in for HOTween's plug-ins (Holoville.HOTween.Plugins), headless: how one property goes from
// its start value to its end value (plain values, rotations by Euler angles, curved paths).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
    /// <summary>Interpolates one property. Startup gets the start value; Evaluate the value at eased fraction e.</summary>
    public abstract class ABSTweenPlugin
    {
        internal bool _relative;
        internal EaseType? _ease;

        internal abstract void Startup(object p_start);

        internal abstract object Evaluate(float e, Type p_type);

        internal ABSTweenPlugin Copy()
        {
            return (ABSTweenPlugin)MemberwiseClone();
        }
    }

    /// <summary>Numbers, vectors and colours, component by component.</summary>
    internal sealed class PlugValue : ABSTweenPlugin
    {
        readonly object _value;
        float[] _from, _to;

        internal PlugValue(object p_value)
        {
            _value = p_value;
        }

        internal override void Startup(object p_start)
        {
            _from = Pack(p_start);
            float[] v = Pack(_value);
            _to = new float[_from.Length];
            for (int i = 0; i < _to.Length; i++)
            {
                _to[i] = (i < v.Length ? v[i] : 0f) + (_relative ? _from[i] : 0f);
            }
        }

        internal override object Evaluate(float e, Type p_type)
        {
            var a = new float[_from.Length];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = _from[i] + (_to[i] - _from[i]) * e;
            }
            if (p_type == typeof(Vector2)) return new Vector2(a[0], a[1]);
            if (p_type == typeof(Vector3)) return new Vector3(a[0], a[1], a[2]);
            if (p_type == typeof(Color)) return new Color(a[0], a[1], a[2], a[3]);
            if (p_type == typeof(double)) return (double)a[0];
            if (p_type == typeof(int)) return (int)Math.Round(a[0]);
            return a[0];
        }

        static float[] Pack(object v)
        {
            switch (v)
            {
                case Vector2 v2: return new[] { v2.x, v2.y };
                case Vector3 v3: return new[] { v3.x, v3.y, v3.z };
                case Color c: return new[] { c.r, c.g, c.b, c.a };
                case IConvertible n: return new[] { Convert.ToSingle(n) };
                default: throw new ArgumentException("HOTween cannot tween a value of type " + (v == null ? "null" : v.GetType().Name));
            }
        }
    }

    /// <summary>Rotation by Euler angles; Beyond360 keeps turns past 360 instead of taking the shortest way.</summary>
    public class PlugQuaternion : ABSTweenPlugin
    {
        Vector3 _endEuler, _from, _to;
        bool _beyond360;

        public PlugQuaternion(Vector3 p_endEuler)
        {
            _endEuler = p_endEuler;
        }

        public PlugQuaternion(Vector3 p_endEuler, EaseType p_easeType, bool p_isRelative)
        {
            _endEuler = p_endEuler;
            _ease = p_easeType;
            _relative = p_isRelative;
        }

        public PlugQuaternion Beyond360(bool p_beyond360)
        {
            _beyond360 = p_beyond360;
            return this;
        }

        /// <summary>A Quaternion property given a Vector3 (Euler angles) or a Quaternion end value.</summary>
        internal static PlugQuaternion FromValue(object p_value)
        {
            return new PlugQuaternion(p_value is Quaternion q ? q.eulerAngles : (Vector3)p_value);
        }

        internal override void Startup(object p_start)
        {
            _from = ((Quaternion)p_start).eulerAngles;
            _to = _relative ? _from + _endEuler : _endEuler;
            if (!_relative && !_beyond360)
            {
                _to = new Vector3(Near(_from.x, _to.x), Near(_from.y, _to.y), Near(_from.z, _to.z));
            }
        }

        static float Near(float p_from, float p_to)
        {
            float d = (p_to - p_from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return p_from + d;
        }

        internal override object Evaluate(float e, Type p_type)
        {
            return Quaternion.Euler(_from + (_to - _from) * e);
        }
    }

    /// <summary>Position along a smooth (Catmull-Rom) curve through the given points, at even speed.</summary>
    public class PlugVector3Path : ABSTweenPlugin
    {
        readonly Vector3[] _path;
        float[] _lengths;
        float _total;

        public PlugVector3Path(Vector3[] p_path, PathType p_pathType)
        {
            // The path type argument is ignored here and every path is followed as a Catmull-Rom
            // curve, unlike HOTween, whose PathType also offers a linear path that runs straight
            // between the points.
            _path = p_path;
        }

        internal override void Startup(object p_start)
        {
            _lengths = new float[Math.Max(0, _path.Length - 1)];
            _total = 0f;
            for (int i = 0; i < _lengths.Length; i++)
            {
                Vector3 prev = _path[i];
                for (int k = 1; k <= 10; k++)
                {
                    Vector3 p = Point(i, k / 10f);
                    _lengths[i] += (p - prev).magnitude;
                    prev = p;
                }
                _total += _lengths[i];
            }
        }

        internal override object Evaluate(float e, Type p_type)
        {
            if (_lengths.Length == 0)
            {
                return _path.Length > 0 ? _path[0] : Vector3.zero;
            }
            float d = e * _total;
            int i = 0;
            while (i < _lengths.Length - 1 && d > _lengths[i])
            {
                d -= _lengths[i];
                i++;
            }
            return Point(i, _lengths[i] > 0f ? d / _lengths[i] : 1f);
        }

        /// <summary>Point at fraction u of segment i; the end points double as their own outer controls.</summary>
        Vector3 Point(int i, float u)
        {
            Vector3 p0 = _path[Math.Max(0, i - 1)], p1 = _path[i], p2 = _path[i + 1], p3 = _path[Math.Min(_path.Length - 1, i + 2)];
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }
    }
}
