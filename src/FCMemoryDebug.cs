using System;

using UnityEngine;

#if !UNITY_WEBPLAYER && !UNITY_WEBGL && !UNITY_FLASH && !UNITY_EDITOR
public static class FCMemoryDebug
{
	static uint s_used = 0;

	static AndroidJavaObject s_thread = null;

	static uint s_free = 0;

	public static void init()
	{
		//Let java read Memory information to update it.
		if(s_thread == null)
		{
			s_thread = new AndroidJavaObject("java.lang.Thread", new AndroidJavaRunnable(updater));
			s_thread.Call("start");
		}
	}

	//Read Memory informations from an external Java Thread. 
	public static void updater()
	{

		//Java
		AndroidJavaClass jcActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject joActivity = jcActivity.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject joContext = joActivity.Call<AndroidJavaObject>("getApplicationContext");
		AndroidJavaObject joSM = joContext.Call<AndroidJavaObject>("getSystemService", joContext.GetStatic<string>("ACTIVITY_SERVICE"));



		Int32 pid = 0;
		using(AndroidJavaObject ra = new AndroidJavaObject("android.app.ActivityManager$RunningAppProcessInfo"))
		{
			joSM.CallStatic("getMyMemoryState", ra);
			pid = ra.Get<Int32>("pid");
		}

		while(true)
		{
			using(AndroidJavaObject jmiMem = new AndroidJavaObject("android.app.ActivityManager$MemoryInfo"))
			{
				joSM.Call("getMemoryInfo", jmiMem);

				s_free = (uint)jmiMem.Get<long>("availMem");

			}
				
			// Process is another thing                         
			AndroidJavaObject[] arrProcessMemory = joSM.Call<AndroidJavaObject[]>("getProcessMemoryInfo", new int[]{pid} );

			if(arrProcessMemory.Length > 0)
			{
				s_used =
					(uint)(1024 * arrProcessMemory[0].Call<int>("getTotalPss"));


				for(int i = 0; i < arrProcessMemory.Length; i++)
				{	

					arrProcessMemory[i].Dispose();

				}
			}



			System.Threading.Thread.Sleep(1000); // 1s
		}





	}



	public static uint Free {

		get {return s_free;}
	}
	
	public static uint Used {

		get {return s_used;}
	}
}
#else
public static class FCMemoryDebug
{
	public static uint Free
	{
		get {return 1000;}
	}
	public static uint Used
	{
		get {return 100;}
	}
}
#endif
