/*
 * Requests one Android permission through a native component and routes the answer to callbacks
 * supplied by the caller. RequestPermission stores both callbacks and passes the native side this
 * GameObject's name and the names of OnPermissionGranted and OnPermissionDenied. The native side
 * calls one of these with the permission string, and each handler logs it and forwards it to the
 * matching stored callback, if there is one.
 */
using UnityEngine;

public class AndroidPermissionsPlugin : AndroidNativePluginBase
{
	private const string MethodName = "requestPermission";
	private const string SuccessCallback = "OnPermissionGranted";
	private const string ErrorCallback = "OnPermissionDenied";

	private AndroidPluginCallback successCallback;
	private AndroidPluginCallback errorCallback;

	protected override string PackageName
	{
		get { return "xyz.solmero.unity.permissions"; }
	}

	protected override string ClassName
	{
		get { return ".PermissionsFragment"; }
	}

	public void RequestPermission(string permission, AndroidPluginCallback okCallback, AndroidPluginCallback nokCallback)
	{
		// These assignments replace the callbacks of any earlier request, so only the latest pair
		// is called.
		this.successCallback = okCallback;
		this.errorCallback = nokCallback;
		
		pluginInstance.Call(MethodName, permission, name, SuccessCallback, ErrorCallback);
	}

	public void OnPermissionGranted(string permission)
	{
		Debug.LogFormat("OnPermissionGranted:{0}", permission);

		if (this.successCallback != null)
		{
			this.successCallback(permission);
		}
	}

	public void OnPermissionDenied(string permission)
	{
		Debug.LogErrorFormat("OnPermissionDenied:{0}", permission);
		
		if (errorCallback != null)
		{
			errorCallback(permission);
		}
	}
}
