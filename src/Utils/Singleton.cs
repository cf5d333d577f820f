/*
 * Holds one lazily created instance per T in a static field. Instance creates it on first access
 * only when T carries AutoInitializeAttribute, and otherwise returns null until Create is called.
 * TeardownSingleton clears the field, so the next Create builds a new instance.
 */
using System;
using UnityEngine;
using Assets.Code.Utils.Attributes;
using LoadingSequencer.Src;
using Assets.Code.Utils.Interfaces;

namespace Assets.Code.Utils {
	/// <summary>
	/// Inheriting from this class ensures there is only ever one in existence.
	/// </summary>
	public abstract class Singleton<T> : ISingletonTeardown where T : class, new() {
		public bool WasAutoInitialized { get; private set; }

		protected static T m_instance;

		public static T Instance {
			get {
				if ( m_instance == null ) {
					if ( Attribute.GetCustomAttributes( typeof( T ), typeof( AutoInitializeAttribute ), true ).Length > 0 ) {
						(Create() as Singleton<T>).WasAutoInitialized = true;
					}
				}
				return m_instance;
			}
		}

		/// <summary>
		/// An auto-initialized instance is reused. Any other existing instance is logged as an
		/// error and replaced.
		/// </summary>
		public static T Create() {
			if ( m_instance != null ) {
				if ( ( m_instance as Singleton<T> ).WasAutoInitialized ) {
					return m_instance;
				} else {
					Debug.LogError( String.Format( "Previous instance of {0} was not deregistered", typeof( T ) ) );
				}
			}
			m_instance = new T();
			return m_instance;
		}

		public static bool HasInstance() {
			return m_instance != null;
		}

		public static bool TryGetInstance( out T instance ) {
			instance = null;
			if ( HasInstance() ) {
				instance = m_instance;
				return true;
			}
			return false;
		}

		[SystemStop]
		protected virtual void Shutdown() {
			TeardownSingleton();
		}

		public void TeardownSingleton() {
			m_instance = null;
		}
	}

}
