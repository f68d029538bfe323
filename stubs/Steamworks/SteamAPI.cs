// Stand-in for Steamworks.NET (Steam client API not in this repository). Steam is the program's licence check: Init always refuses here.
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		/// <summary>There is no Steam client here, so the API never initialises.</summary>
		public static bool Init()
		{
			return false;
		}

		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		public static void Shutdown()
		{
		}

		public static void RunCallbacks()
		{
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
		}
	}

	public static class Packsize
	{
		public static bool Test()
		{
			return true;
		}
	}

	public static class DllCheck
	{
		public static bool Test()
		{
			return true;
		}
	}

	public struct AppId_t
	{
		public static readonly AppId_t Invalid = new AppId_t(0x0);
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public override string ToString()
		{
			return m_AppId.ToString();
		}
	}
}
