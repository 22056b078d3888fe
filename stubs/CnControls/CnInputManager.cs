// Small working replacement for CnControls' CnInputManager that src/ uses: the axes and buttons are
// read from the engine stand-in's Input. Written from its callers in src/.
using UnityEngine;

namespace CnControls
{
	public static class CnInputManager
	{
		public static float GetAxisRaw(string axisName) { return Input.GetAxisRaw(axisName); }
		public static bool GetButtonDown(string buttonName) { return Input.GetButtonDown(buttonName); }
	}
}
