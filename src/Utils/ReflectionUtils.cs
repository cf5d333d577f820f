/*
 * Wraps System.Reflection for lookups that climb the base-type chain, for reading and writing
 * fields by dotted path, for finding concrete subtypes across loaded assemblies, and for
 * constructing objects. Each ...WithInheritance entry point adds BindingFlags.DeclaredOnly and
 * hands off to a recursive helper that visits one type per level. That way private fields of base
 * classes are reached, which a plain GetFields call with NonPublic does not return.
 * GetMemberByName and SetMemberByName resolve paths through GetMemberFromPath, which builds on
 * GetFieldWithInheritance. Construct keeps a static per-type constructor cache that nothing
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.Linq;

namespace Assets.Code.Utils {
	//Static utility class for reflection-based services.
	public static class ReflectionUtils {

		/// <summary>
		/// STATIC_METHOD_FLAGS and STATIC_FLAGS hold the same bits, and so do MEMBER_METHOD_FLAGS
		/// and ALL_SERIALIZABLE_FLAGS. None of them include FlattenHierarchy, so static members of
		/// base types are reached only through the base-chain walks below.
		/// </summary>
		public static readonly BindingFlags STATIC_METHOD_FLAGS			= BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		public static readonly BindingFlags MEMBER_METHOD_FLAGS			= BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static readonly BindingFlags STATIC_FLAGS				= BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		public static readonly BindingFlags ALL_INFO_FLAGS				= BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		public static readonly BindingFlags ALL_SERIALIZABLE_FLAGS		= BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static readonly object[] NO_PARAMS_ARR = new object[0];
		private static readonly Type[] NO_TYPES_ARR = new Type[0];
		/// <summary>
		/// Holds the GetConstructor result for each type passed to the parameterless Construct. The
		/// overload that takes arguments does not use it.
		/// </summary>
		private static readonly Dictionary<Type,ConstructorInfo> ConstructorCache = new Dictionary<Type,ConstructorInfo>();

		public static List<FieldInfo> GetSerializedFieldsWithInheritance( this Type type, BindingFlags flags ) {
			return GetSerializedFieldsWithInheritanceHelper( type, flags | BindingFlags.DeclaredOnly );
		}

		/// <summary>
		/// Recursion reaches the root type first, so the list runs from the furthest base class to
		/// the given type. For example, for B : A, A's fields come before B's. A field is kept when
		/// it is public or carries SerializeField.
		/// </summary>
		private static List<FieldInfo> GetSerializedFieldsWithInheritanceHelper( this Type type, BindingFlags flags ) {
			List<FieldInfo> returnList;
			if ( type.BaseType == null ) {
				returnList = new List<FieldInfo>();
			} else {
				returnList = GetSerializedFieldsWithInheritanceHelper( type.BaseType, flags );
			}
			foreach ( var field in type.GetFields( flags ) ) {
				if ( field.IsPublic || field.GetCustomAttribute<SerializeField>() != null ) {
					returnList.Add( field );
				}
			}
			return returnList;
		}

		public static List<FieldInfo> GetFieldsWithInheritance( this Type type, BindingFlags flags ) {
			return GetFieldsWithInheritanceHelper( type, flags | BindingFlags.DeclaredOnly );
		}

		/// <summary>
		/// Uses the same root-first order as the serialized-field walk, but keeps every field the
		/// flags return.
		/// </summary>
		private static List<FieldInfo> GetFieldsWithInheritanceHelper( this Type type, BindingFlags flags ) {
			List<FieldInfo> returnList;
			if ( type.BaseType == null ) {
				returnList = new List<FieldInfo>();
			} else {
				returnList = GetFieldsWithInheritanceHelper( type.BaseType, flags );
			}
			returnList.AddRange( type.GetFields( flags ) );
			return returnList;
		}

		public static FieldInfo GetFieldWithInheritance( this Type type, string name, BindingFlags flags ) {
			return GetFieldWithInheritanceHelper( type, name, flags | BindingFlags.DeclaredOnly );
		}

		/// <summary>
		/// Checks the given type before its bases, so a derived field hides a base field with the
		/// same name. Returns null when no type in the chain declares it.
		/// </summary>
		private static FieldInfo GetFieldWithInheritanceHelper( this Type type, string name, BindingFlags flags ) {
			var field = type.GetField( name, flags );
			if (field == null && type.BaseType != null ) {
				field = GetFieldWithInheritanceHelper( type.BaseType, name, flags );
			}
			return field;
		}

		public static List<MemberInfo> GetMembersWithInheritance( this Type type, BindingFlags flags ) {
			return GetMembersWithInheritanceHelper( type, flags | BindingFlags.DeclaredOnly );
		}

		private static List<MemberInfo> GetMembersWithInheritanceHelper( this Type type, BindingFlags flags ) {
			List<MemberInfo> returnList;
			if ( type.BaseType == null ) {
				returnList = new List<MemberInfo>();
			} else {
				returnList = GetMembersWithInheritanceHelper( type.BaseType, flags );
			}
			returnList.AddRange( type.GetMembers( flags ) );
			return returnList;
		}

		public static MemberInfo GetMemberWithInheritance( this Type type, string name, BindingFlags flags ) {
			return GetMemberWithInheritanceHelper( type, name, flags | BindingFlags.DeclaredOnly );
		}

		/// <summary>
		/// Searches with GetField, derived type first, so the result is either a FieldInfo or null.
		/// </summary>
		private static MemberInfo GetMemberWithInheritanceHelper( this Type type, string name, BindingFlags flags ) {
			MemberInfo member = type.GetField( name, flags );
			if ( member == null && type.BaseType != null ) {
				member = GetMemberWithInheritanceHelper( type.BaseType, name, flags );
			}
			return member;
		}

		/// <summary>
		/// The path is dot-separated field names. An "Array.data[N]" pair indexes into an IList,
		/// e.g. "items.Array.data[2].hp" reads element 2 and then its hp field. On return, fieldObj
		/// is the object that owns the returned field. A path ending in "data[N]" names element N
		/// itself: elementIndex is N and fieldObj is the list, otherwise elementIndex is -1.
		/// </summary>
		private static FieldInfo GetMemberFromPath( object obj, string varName, out object fieldObj, out int elementIndex ) {
			// type tracks the declared type used for name lookups, while fieldObj tracks the live
			// object. They start as obj's runtime type and obj itself.
			var type = obj.GetType();
			var split = varName.Split( '.' );
			FieldInfo member = null;
			fieldObj = obj;
			elementIndex = -1;
			for ( int i = 0; i < split.Length; ++i ) {
				var varN = split[i];
				// Every segment after the first begins by stepping fieldObj into the value of the
				// field found for the previous segment.
				if ( member != null ) {
					fieldObj = member.GetValue( fieldObj );
				}
				int index;
				// Substring(5, Length - 6) strips the leading "data[" and the trailing "]". For
				// example, "data[12]" gives "12".
				if ( varN == "Array" && int.TryParse( split[ i + 1 ].Substring( 5, split[ i + 1 ].Length - 6 ), out index ) ) {
					var list = fieldObj as System.Collections.IList;
					// When "data[N]" is the final segment, the target is the element itself, so
					// the loop stops while fieldObj is still the list.
					if ( i + 2 == split.Length ) {
						elementIndex = index;
						break;
					}
					fieldObj = list[ index ];
					member = fieldObj.GetType().GetFieldWithInheritance( split[ i + 2 ], ALL_INFO_FLAGS );
					// Skips "data[N]" and the field name after it, since this branch used both.
					// The loop's ++i then moves on to the next segment.
					i += 2;
				} else {
					member = type.GetFieldWithInheritance( varN, ALL_INFO_FLAGS );
				}
				// Later segments are looked up on the field's declared type, not on the runtime
				// type of its value.
				type = member.FieldType;
			}
			return member;
		}

		public static object GetMemberByName( this object obj, string varName ) {
			object fieldObject;
			var member = GetMemberFromPath( obj, varName, out fieldObject, out int elementIndex );
			// Reads through the IList when the path ends at an element. Otherwise it reads the
			// field's value from the object that owns it.
			return elementIndex >= 0 ? ( (System.Collections.IList)fieldObject )[ elementIndex ] : member.GetValue( fieldObject );
		}

		public static void SetMemberByName( this object obj, string varName, object value ) {
			object fieldObject;
			var member = GetMemberFromPath( obj, varName, out fieldObject, out int elementIndex );
			if ( elementIndex >= 0 ) {
				( (System.Collections.IList)fieldObject )[ elementIndex ] = value;
			} else {
				member.SetValue( fieldObject, value );
			}
		}

		/// <summary>
		/// Get a static member by name.
		/// </summary>
		public static object GetStaticMemberByName( this Type type, string varName ) {
			// DeclaredOnly combined with the static flags walks each base type, and GetValue(null)
			// reads a static field.
			return type.GetFieldWithInheritance( varName, STATIC_FLAGS ).GetValue( null );
		}

		/// <summary>
		/// Resolves a path of fields from a type. Eg : Mission.BaddieTypesList.BaseVariant.InitialState.
		/// Returns the last field in the path or null if the path was invalid.
		/// </summary>
		public static FieldInfo GetFieldViaPath( this Type type, string path ) {
			var curType = type;
			var curField = type.GetField( path );

			// Each segment is looked up on the previous field's declared type using GetField's
			// default flags, so only public fields match. The first segment that is not found
			// makes the method return null.
			foreach ( var eachPath in path.Split( '.' ) ) {
				curField = curType.GetField( eachPath );
				if ( curField != null ) {
					curType = curField.FieldType;
				} else {
					return null;
				}
			}

			return curField;
		}

		/// <summary>
		/// Will return a list of all non-abstract subclass/subinterface-implementer types.
		/// </summary>
		public static List<System.Type> GetSubtypes( this System.Type parentType ) {
			List<System.Type> returnSet;
			// For an interface, any concrete class or struct that implements it qualifies, generic
			// ones included. For a class, IsSubclassOf leaves out the class itself, and abstract
			// and generic types are dropped. Every call scans all types in every loaded assembly.
			if ( parentType.IsInterface ) {
				returnSet =
					new List<System.Type>( System.AppDomain.CurrentDomain.GetAssemblies()
						.SelectMany( assembly => assembly.GetTypes(), ( assembly, type ) => new { assembly, type }
						).Where( a => parentType.IsAssignableFrom( a.type ) && !a.type.IsInterface && !a.type.IsAbstract )
						.Select( a => a.type ) );
			} else {
				returnSet =
					new List<System.Type>( System.AppDomain.CurrentDomain.GetAssemblies()
						.SelectMany( assembly => assembly.GetTypes(), ( assembly, type ) => new { assembly, type }
						).Where( a => a.type.IsSubclassOf( parentType ) && !a.type.IsAbstract && !a.type.IsGenericType )
						.Select( a => a.type ) );
			}
			return returnSet;
		}

		public static object Construct( this Type type ) {
			// Value types, arrays and List<T> go through Activator.CreateInstance and skip the
			// cache.
			if ( type.IsValueType
				|| type.IsArray
				|| type.IsList()
				) {
				return Activator.CreateInstance( type );
			}

			ConstructorInfo ctor;
			// The parameterless constructor may be public or non-public. On
			// AmbiguousMatchException nothing is cached, so a later call repeats the lookup.
			if ( !ConstructorCache.ContainsKey( type ) ) {
				try {
					ctor = type.GetConstructor( MEMBER_METHOD_FLAGS, null, Type.EmptyTypes, null );
				} catch ( System.Reflection.AmbiguousMatchException ) {
					Debug.LogError( "Couldn't find a single default constructor for " + type.FullName + " for json deserialization" );
					throw;
				}
				ConstructorCache.Add( type, ctor );
			} else {
				ctor = ConstructorCache[ type ];
			}
			return ctor.Invoke( NO_PARAMS_ARR );
		}

		public static ObjT Construct<ObjT>() where ObjT : class {
			return (ObjT) Construct( typeof( ObjT ) );
		}

		public static object Construct( this Type type, params object[] args ) {
			if ( type.IsValueType
				|| type.IsArray
				|| type.IsList()
				) {
				return Activator.CreateInstance( type, args );
			}

			ConstructorInfo ctor;
			int numArgs = args.Length;
			// Constructor parameters are matched against the runtime type of each argument, so
			// every argument must be non-null.
			Type[] argTypes = new Type[ numArgs ];
			for ( var i = 0; i < numArgs; ++i ) {
				var arg = args[ i ];
				argTypes[ i ] = arg.GetType();
			}
			try {
				ctor = type.GetConstructor( MEMBER_METHOD_FLAGS, null, argTypes, null );
			} catch ( System.Reflection.AmbiguousMatchException ) {
				Debug.LogError( string.Format( "Couldn't find a single constructor for {0} with args {1}", type.FullName, argTypes ) );
				throw;
			}
			return ctor.Invoke( args );
		}

		public static bool IsList( this Type type ) {
			// Only List<T> itself matches. Subclasses of List<T> and other IList types return
			// false.
			return type.IsGenericType
				&& type.GetGenericTypeDefinition() == typeof( List<> );
		}

		public static bool IsArrayOf( this Type type, Type containedType ) {
			// The element type only has to be assignable to containedType. For example, string[]
			// counts as an array of object.
			return type.IsArray && containedType.IsAssignableFrom( type.GetElementType() );
		}

		public static bool IsListOf( this Type type, Type containedType ) {
			if ( type.IsList() ) {
				var genericType = type.GetGenericArguments().Single();
				return containedType.IsAssignableFrom( genericType );
			}
			return false;
		}

		/// <summary>
		/// Tells us if a type equals a generic type. Since these are generics we have to
		/// go up the inheritance tree.
		/// </summary>
		/// <param name="genericType">The generic type, ie List<></param>
		/// <param name="type">The list to check.</param>
		/// <returns>True if the type is of a class that is derived from a generic type.</returns>
		public static bool IsAssignableFromGeneric( this Type genericType, Type type ) {
			// Walks the base-class chain only and does not check interfaces. For example, for
			// class Foo : List<int>, typeof(List<>) matches at Foo's base type.
			if ( type.IsGenericType && type.GetGenericTypeDefinition() == genericType ) {
				return true;
			}

			var baseType = type.BaseType;
			if ( baseType == null ) {
				return false;
			}

			return IsAssignableFromGeneric( genericType, baseType );
		}

		public static Type GetArrayElementType( this Type type ) {
			return type.GetElementType();
		}

		public static Type GetListElementType( this Type listType ) {
			return listType.GetGenericArguments()[ 0 ];
		}

		/// <summary>
		/// Given a type, returns the array element type or the list element 
		/// based on whether it's an array.
		/// </summary>
		public static Type GetArrayOrListElementType( this Type type ) {
			if ( type.IsArray ) {
				return type.GetElementType();
			} else {
				// Any type that is not an array yields its first generic argument.
				return type.GetGenericArguments()[ 0 ];
			}
		}

		public static bool IsUserDefinedType( this Type type ) {
			// GetExecutingAssembly is the assembly that holds this utility class, so true means
			// the type is compiled into that same assembly.
			return type.Assembly == Assembly.GetExecutingAssembly();
		}

		public static MethodInfo GetMethodByName( this Type type, string name, bool isStatic = false ) {
			// GetMethod with only a name and flags throws AmbiguousMatchException when several
			// overloads match.
			MethodInfo method = type.GetMethod( name, isStatic ? STATIC_METHOD_FLAGS : MEMBER_METHOD_FLAGS );
			return method;
		}

		/// <summary>
		/// Without DeclaredOnly or FlattenHierarchy, GetMethod does not return inherited private
		/// methods or inherited statics. The base chain is therefore searched whenever nothing is
		/// found.
		/// </summary>
		public static MethodInfo GetMethodByNameWithInheritance( this Type type, string name, bool isStatic = false ) {
			MethodInfo method = type.GetMethodByName( name, isStatic );
			if ( method == null ) {
				var baseType = type.BaseType;
				if ( baseType != null ) {
					method = baseType.GetMethodByNameWithInheritance( name, isStatic );
				}
			}
			return method;
		}

		/// <summary>
		/// Returns null, if the generic method wasn't found.
		/// </summary>
		public static MethodInfo GetGenericMethodByName( this Type type, string name, bool isStatic, params Type[] genericTypes ) {
			MethodInfo method = type.GetMethod( name, isStatic ? STATIC_METHOD_FLAGS : MEMBER_METHOD_FLAGS );
			// MakeGenericMethod needs a generic method definition whose number of type parameters
			// matches genericTypes.
			return method != null ? method.MakeGenericMethod( genericTypes ) : null;
		}

		public static MethodInfo GetGenericMethodByNameWithInheritance( this Type type, string name, bool isStatic, params Type[] genericTypes ) {
			MethodInfo method = type.GetMethod( name, isStatic ? STATIC_METHOD_FLAGS : MEMBER_METHOD_FLAGS );
			if ( method == null ) {
				var baseType = type.BaseType;
				if ( baseType != null ) {
					return baseType.GetGenericMethodByNameWithInheritance( name, isStatic, genericTypes );
				}
				return null;
			}
			return method.MakeGenericMethod( genericTypes );
		}
	}
}
