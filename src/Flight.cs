using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Scroller;

/// <summary>The cockpit's flight rules as plain functions of the ship's state.</summary>
public static class Flight
{
    /// <summary>
    /// The velocity thrust leaves, and whether it burns fuel. Without fuel nothing changes. Within
    /// maxSpeed the wanted velocity stands; past it the ship keeps its new heading at maxSpeed, so a
    /// turn still turns but the speed never rises above the cap. A burn that changes nothing is free.
    /// </summary>
    public static (Vector3 Vel, bool Thrust) ResolveThrust(Vector3 vel, Vector3 wanted, float maxSpeed, bool hasFuel)
    {
        if (!hasFuel) return (vel, false);
        var next = wanted.Length() <= maxSpeed ? wanted : Vector3.Normalize(wanted) * maxSpeed;
        return (next, (next - vel).LengthSquared() > 1e-6f);
    }

    /// <summary>Slows toward a stop by dv, never past it.</summary>
    public static Vector3 Brake(Vector3 vel, float dv)
    {
        float s = vel.Length();
        return s <= dv ? Vector3.Zero : vel - vel / s * dv;
    }

    /// <summary>Where a timed trip stands: along the straight line by elapsed / eta, held to [0, 1].</summary>
    public static Vector3 DriftPosition(Vector3 origin, Vector3 dest, double elapsed, double eta)
    {
        if (eta <= 0) return dest;
        return Vector3.Lerp(origin, dest, (float)Math.Clamp(elapsed / eta, 0.0, 1.0));
    }

    /// <summary>Eases r toward target at rate per second, never overshooting.</summary>
    public static float EaseRadius(float r, float target, float dt, float rate)
        => r + (target - r) * MathF.Min(1f, dt * rate);
}

/// <summary>A NAV leg as voyage.sav keeps it: the trip runs on the wall clock from its departure.</summary>
public readonly record struct VoyageState(long DepartUtcTicks, Vector3 Origin, Vector3 Dest, double EtaSeconds,
    int Planet, bool Paused, Vector3 FrozenPos);

/// <summary>The parked or coasting ship as ship.sav keeps it.</summary>
public readonly record struct ShipState(long SavedUtcTicks, Vector3 Pos, Vector3 Vel, Quaternion Orient);

public static class Voyage
{
    public static string[] Serialize(VoyageState st) => new[]
    {
        "depart=" + SaveLines.Num(st.DepartUtcTicks),
        "origin=" + SaveLines.Vec(st.Origin),
        "dest=" + SaveLines.Vec(st.Dest),
        "eta=" + SaveLines.Num(st.EtaSeconds),
        "planet=" + SaveLines.Num(st.Planet),
        "paused=" + (st.Paused ? "1" : "0"),
        "frozen=" + SaveLines.Vec(st.FrozenPos),
    };

    /// <summary>False when a field is missing or malformed.</summary>
    public static bool TryParse(string[] lines, out VoyageState st)
    {
        st = default;
        var f = SaveLines.Fields(lines);
        if (!SaveLines.Long(f, "depart", out long depart) || !SaveLines.Vec(f, "origin", out var origin)
            || !SaveLines.Vec(f, "dest", out var dest) || !SaveLines.Double(f, "eta", out double eta)
            || !SaveLines.Long(f, "planet", out long planet) || !f.TryGetValue("paused", out var paused)
            || paused is not ("0" or "1") || !SaveLines.Vec(f, "frozen", out var frozen))
            return false;
        st = new VoyageState(depart, origin, dest, eta, (int)planet, paused == "1", frozen);
        return true;
    }

    /// <summary>A held leg waits where it was frozen; a running one is where its timer says.</summary>
    public static Vector3 ResumePosition(VoyageState st, DateTime nowUtc)
        => st.Paused ? st.FrozenPos
            : Flight.DriftPosition(st.Origin, st.Dest, (nowUtc - new DateTime(st.DepartUtcTicks, DateTimeKind.Utc)).TotalSeconds, st.EtaSeconds);
}

public static class ShipSave
{
    public static string[] Serialize(ShipState st) => new[]
    {
        "saved=" + SaveLines.Num(st.SavedUtcTicks),
        "pos=" + SaveLines.Vec(st.Pos),
        "vel=" + SaveLines.Vec(st.Vel),
        "orient=" + string.Join(";", SaveLines.Num(st.Orient.X), SaveLines.Num(st.Orient.Y), SaveLines.Num(st.Orient.Z), SaveLines.Num(st.Orient.W)),
    };

    /// <summary>False when a field is missing or malformed; the orientation may be absent.</summary>
    public static bool TryParse(string[] lines, out ShipState st)
    {
        st = default;
        var f = SaveLines.Fields(lines);
        if (!SaveLines.Long(f, "saved", out long saved) || !SaveLines.Vec(f, "pos", out var pos) || !SaveLines.Vec(f, "vel", out var vel))
            return false;
        var orient = default(Quaternion);
        if (f.TryGetValue("orient", out var o))
        {
            var q = SaveLines.Floats(o, 4);
            if (q == null) return false;
            orient = new Quaternion(q[0], q[1], q[2], q[3]);
        }
        st = new ShipState(saved, pos, vel, orient);
        return true;
    }

    /// <summary>Coast while away: the saved position plus the velocity times the seconds since the save.</summary>
    public static Vector3 ResumePosition(ShipState st, DateTime nowUtc)
        => st.Pos + st.Vel * (float)Math.Max(0, (nowUtc - new DateTime(st.SavedUtcTicks, DateTimeKind.Utc)).TotalSeconds);
}

/// <summary>key=value lines in the invariant culture, shared by the voyage and ship saves.</summary>
internal static class SaveLines
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Num(double v) => v.ToString("R", Inv);
    public static string Num(float v) => v.ToString("R", Inv);
    public static string Num(long v) => v.ToString(Inv);
    public static string Vec(Vector3 v) => Num(v.X) + ";" + Num(v.Y) + ";" + Num(v.Z);

    public static Dictionary<string, string> Fields(string[] lines)
    {
        var f = new Dictionary<string, string>();
        foreach (var line in lines ?? Array.Empty<string>())
        {
            int eq = line.IndexOf('=');
            if (eq > 0) f[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
        return f;
    }

    public static float[] Floats(string s, int n)
    {
        var parts = s.Split(';');
        if (parts.Length != n) return null;
        var r = new float[n];
        for (int i = 0; i < n; i++)
            if (!float.TryParse(parts[i], NumberStyles.Float, Inv, out r[i])) return null;
        return r;
    }

    public static bool Vec(Dictionary<string, string> f, string key, out Vector3 v)
    {
        v = default;
        var p = f.TryGetValue(key, out var s) ? Floats(s, 3) : null;
        if (p == null) return false;
        v = new Vector3(p[0], p[1], p[2]);
        return true;
    }

    public static bool Long(Dictionary<string, string> f, string key, out long v)
    {
        v = 0;
        return f.TryGetValue(key, out var s) && long.TryParse(s, NumberStyles.Integer, Inv, out v);
    }

    public static bool Double(Dictionary<string, string> f, string key, out double v)
    {
        v = 0;
        return f.TryGetValue(key, out var s) && double.TryParse(s, NumberStyles.Float, Inv, out v);
    }
}
