// Stand-in for the Unity engine's Android bridge (UnityEngine.AndroidJavaClass/AndroidJavaObject):
// no device here, so it answers the package-info calls the game makes (the current activity, its
// context, the package manager and the package info) with this build's version and package name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public const string cPackageName = "com.example.puzzlerpg";
		public const string cVersionName = "1.0.0";

		readonly string mKind;
		readonly Dictionary<string, object> mFields = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args)
		{
			mKind = className;
		}

		object Field(string name)
		{
			object v;
			if (!mFields.TryGetValue(name, out v))
			{
				switch (mKind + "." + name)
				{
					case "com.unity3d.player.UnityPlayer.currentActivity": v = new AndroidJavaObject("android.app.Activity"); break;
					case "android.content.pm.PackageManager.GET_ACTIVITIES": v = 1; break;
					case "android.content.pm.PackageInfo.versionName": v = cVersionName; break;
					case "android.content.pm.PackageInfo.packageName": v = cPackageName; break;
					default: throw new InvalidOperationException("AndroidJavaObject: no field " + mKind + "." + name);
				}
				mFields[name] = v;
			}
			return v;
		}

		public FieldType Get<FieldType>(string fieldName) { return (FieldType)Field(fieldName); }
		public FieldType GetStatic<FieldType>(string fieldName) { return (FieldType)Field(fieldName); }

		/// <summary>
		/// Arguments are ignored: getPackageInfo gives this build's package info whatever package
		/// name and flags it is passed, where Android looks up the named package.
		/// </summary>
		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			switch (methodName)
			{
				case "getApplicationContext": return (ReturnType)(object)new AndroidJavaObject("android.content.Context");
				case "getPackageManager": return (ReturnType)(object)new AndroidJavaObject("android.content.pm.PackageManager");
				case "getPackageName": return (ReturnType)(object)cPackageName;
				case "getPackageInfo": return (ReturnType)(object)new AndroidJavaObject("android.content.pm.PackageInfo");
				default: throw new InvalidOperationException("AndroidJavaObject: no method " + mKind + "." + methodName);
			}
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
