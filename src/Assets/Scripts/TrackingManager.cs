/*
 * Static helpers that send Unity Analytics custom events. TrackEvent does nothing while Analytics
 * is disabled, whereas TrackError and TrackStart send regardless. Error and start events carry
 * product name, version, platform and the XR device model, and errors add a description and the
 * current stack trace.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System;

public class TrackingManager {

    public static void TrackEvent(string eventname)
    {
        if (!Analytics.enabled)
        {
            return;
        }
        Analytics.CustomEvent(eventname);
    }

    public static void TrackEvent(string eventname, IDictionary<string, object> parameters)
    {
        if (!Analytics.enabled)
        {
            return;
        }
        Analytics.CustomEvent(eventname, parameters);
    }

    /// <summary>
    /// Returns the expression unchanged so it can sit inside an if; a false value is reported as a
    /// Failed Assertion event.
    /// </summary>
    public static bool AssertedTracking(bool expression, string description = null)
    {
        if (expression)
        {
            return true;
        }
        else
        {
            TrackError(description, "Failed Assertion");
            return false;
        }
    }

    public static void TrackError(string description, string eventName = "Error")
    {
        // Captured here, so the trace also contains this method's frame and its callers.
        var stacktrace = System.Environment.StackTrace;
        var parameters = new Dictionary<string, object>();
        parameters.Add("error description", description);
        parameters.Add("stacktrace", stacktrace);
        parameters.Add("product", Application.productName);
        parameters.Add("version", Application.version);
        parameters.Add("platform", Application.platform.ToString());
        parameters.Add("VR", getVRPlatformName());
        Analytics.CustomEvent(eventName, parameters);
    }

    public static void TrackStart()
    {
        var eventName = "AppStart";
        var parameters = new Dictionary<string, object>();
        parameters.Add("product", Application.productName);
        parameters.Add("version", Application.version);
        parameters.Add("platform", Application.platform.ToString());
        parameters.Add("VR", getVRPlatformName());
        Analytics.CustomEvent(eventName, parameters);
    }

    /// <summary>
    /// Reports the XR device model, or the text no VR when no device is present.
    /// </summary>
    static string getVRPlatformName()
    {
        if (UnityEngine.XR.XRDevice.isPresent)
        {
            return UnityEngine.XR.XRDevice.model;
        }
        return "no VR";
    }
}
