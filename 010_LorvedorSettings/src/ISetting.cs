namespace Lorvedor.Settings {
	/// <summary>
	/// 設定クラス
	/// </summary>
	public interface ISetting {
		/// <summary>
		/// Gives the setting the object it reports property, value and error changes to.
		/// </summary>
		void setCallbacks(ISettingsCallbacks callbacks);
		/// <summary>
		/// Checks the value again and updates error and hasError.
		/// </summary>
		void revalidate(string key);
		/// <summary>
		/// Error string
		/// </summary>
		string error { get; }

		object sourceValDefaultObj { get; }
		object sourceValObj { get; }
		object targetValObj { get; }
		/// <summary>
		/// A separate copy of the current target value.
		/// </summary>
		object targetValObjClone { get; }

		/// <summary>
		/// The key the setting raises its changes under (the name of its property).
		/// </summary>
		string key { get; set; }

		bool isInitialized { get; set; }
		bool hasError { get; }

		void setDefaultValue(string key);
	}

	/// <summary>
	/// Receives the setting key and its new value.
	/// </summary>
	public delegate void SettingChangedDelegate(string key, object value);

	/// <summary>
	/// Calls a setting makes to report its changes, each identified by key.
	/// </summary>
	public interface ISettingsCallbacks {
		void raisePropertyChanged(string key);
		void raiseSettingChanged(string key, object value);
		void raiseErrorsChanged(string key);
	}
}
