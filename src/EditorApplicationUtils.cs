/// <summary>
/// Reports edit-mode and serializing state; both properties always read false.
/// </summary>
public static class EditorApplicationUtils {
	static bool m_isInEditMode;
	static bool m_isSerializing;

	public static bool IN_EDIT_MODE {
		get { return false; }
	}

	public static bool IS_SERIALIZING {
		get { return false; }
	}
}
