/*
 * Declares plain-field structs and integer-backed enums for window composition accent settings,
 * plus an enum of numbered module identifiers. The structs have no explicit layout attributes, so
 * C# gives them sequential layout that follows their field order.
 */
using System;

namespace CalsaLix {
	internal struct AccentPolicy {
		public AccentState AccentState;
		public int AccentFlags;
		public int GradientColor;
		public int AnimationId;
	}

	/// <summary>
	/// Values 0 to 4 are set explicitly, so each name keeps its integer when it is stored in
	/// AccentPolicy.AccentState.
	/// </summary>
	internal enum AccentState: int {
		ACCENT_DISABLED = 0,
		ACCENT_ENABLE_GRADIENT = 1,
		ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
		ACCENT_ENABLE_BLURBEHIND = 3,
		ACCENT_INVALID_STATE = 4
	}

	public enum ModuleName: uint {
		HOMEP = 0,
		DDP = 1,
		PBP = 2,
		DISP = 3,
		OVGP = 4,
		POP = 5,
		SEP = 6,
		PRP = 7,
		DSP = 8,
		SCP = 9,
		HELPP = 10
	}

	internal enum WindowCompositionAttribute: int {
		WCA_ACCENT_POLICY = 19
	}

	internal struct WindowCompositionAttributeData {
		public WindowCompositionAttribute Attribute;
		public IntPtr Data;
		public int SizeOfData;
	}
}
