using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Management.Automation;
using System.Reflection;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Parser for converting output 'PSObject' to generic .NET type.
    /// </summary>
    internal static class PSObjectParser
    {
        /// <summary>
        /// Convert the PSObject with results to the given type T.
        /// </summary>
        /// <param name="type">Type to convert to.</param>
        /// <param name="obj">PSObject with "IsSuccess" property.</param>
        /// <returns></returns>
        public static object Get( Type type, PSObject obj )
        {
            // Create an instance of T
            var instance = Activator.CreateInstance( type );

            PropertyInfo[] properties = type.GetProperties( BindingFlags.Public | BindingFlags.Instance );
            foreach ( var p in properties )
            {
                Type propertyType = p.PropertyType;
                PSPropertyInfo propWrapper =
                    obj.Properties.FirstOrDefault( i => i.Name == p.Name );
                if ( ( propWrapper != null ) && !( propWrapper.Value == null ) && !( propWrapper.Value == null ) )
                {
                    if ( p.PropertyType == typeof( List<string> ) )
                    {
                        // Deserializing string array sets the value to string like: one two three four
                        var listBase = propWrapper.Value is PSObject ? ( (PSObject)propWrapper.Value ).BaseObject as IList : propWrapper.Value as IList;
                        if ( listBase != null )
                        {
                            p.SetValue( instance, new List<string>( listBase.Cast<object>().Where( i => i != null ).Select( i => i.ToString() ) ) );
                        }
                        else
                        {
                            var errors = propWrapper.Value.ToString().Split( new char[] { ',', ' ' } , StringSplitOptions.RemoveEmptyEntries );//convert ' ' separated string to a string array
                            p.SetValue( instance, new List<string>( errors ) );
                        }
                    }
                    else if ( propertyType.IsGenericType &&
                          propertyType.FullName.StartsWith("System.Collections.Generic.List") )
                    {
                        // Assuming .NET type T implements IList
                        // Processing generic list type
                        object listObject = GetList( propertyType, propWrapper.Value as PSObject );
                        p.SetValue( instance, listObject );
                    }
                    else if ( ( propertyType.FullName == "System.Collections.Hashtable" ) && ( ( propWrapper.TypeNameOfValue == "System.Collections.Hashtable" ) || ( propWrapper.Value.GetType() == typeof( PSPrimitiveDictionary ) ) || ( propWrapper.Value.GetType() == typeof( Hashtable ) ) ) )
                    {
                        p.SetValue( instance, GetHashtable( propWrapper.Value as Hashtable ) );
                    }
                    else if ( p.PropertyType == typeof( DateTime ) || p.PropertyType == typeof( DateTime? ) )
                    {
                        DateTime dt;
                        if ( DateTime.TryParse( propWrapper.Value.ToString(), out dt ) )
                        {
                            p.SetValue( instance, dt );
                        }
                    }
                    else if ( p.PropertyType == typeof( string ) )
                    {
                        // Is this Type a string
                        p.SetValue( instance, propWrapper.Value.ToString() );
                    }
                    else if ( p.PropertyType.IsEnum )
                    {
                        try
                        {
                            var eValue = Enum.Parse( p.PropertyType, propWrapper.Value as string, true );
                            p.SetValue( instance, eValue );
                        }
                        catch { } // Do not handle; Upstream exception should generate message in lieu of this.
                    }
                    else if ( !p.PropertyType.IsPrimitive && propWrapper.Value.GetType() == typeof( PSObject ) )
                    {
                        if ( ( (PSObject)propWrapper.Value ).BaseObject.GetType() == typeof( Hashtable ) )
                        {
                            p.SetValue( instance, GetHashtable( ( (PSObject)propWrapper.Value ).BaseObject as Hashtable ) );
                        }
                        else
                        {
                            p.SetValue( instance, Get( p.PropertyType, (PSObject)propWrapper.Value ) ); //recursively construct the child types
                        }
                    }
                    else
                    {
                        try
                        {
                            var value = Convert.ChangeType( propWrapper.Value, p.PropertyType );
                            p.SetValue( instance, value );
                        }
                        catch( Exception ) { } // Do not handle; Upstream exception should generate message in lieu of this.
                    }
                }
            }

            return instance;
        }

        private static object GetHashtable( Hashtable propPsObj )
        {

            var hashtable = new Hashtable();
            foreach ( var key in propPsObj.Keys )
            {
                var value = propPsObj[key];
                var baseValue = value is PSObject ? ( (PSObject)value ).BaseObject : value;
                if ( baseValue is Hashtable )
                {
                    hashtable.Add( key, GetHashtable( baseValue as Hashtable ) );
                }
                else
                {
                    hashtable.Add( key, baseValue );
                }

            }
            return hashtable;
        }

        /// <summary>
        /// Gets an instance of List&lt;T&gt; from the PSObject.
        /// </summary>
        /// <param name="gt">Type of List object e.g. List&lt;string&gt;.</param>
        /// <param name="propPsObj">PSObject representing list object.</param>
        /// <returns>Instance of List&lt;T&gt;.</returns>
        private static object GetList( Type gt, PSObject propPsObj )
        {
            object listObject = Activator.CreateInstance(gt);
            if (propPsObj == null)
            {
                return listObject;
            }

            var ar = propPsObj.BaseObject as ArrayList;
            if (propPsObj.TypeNames.Contains("Deserialized.System.Object[]"))
            {
                foreach (var item in ar)
                {
                    object element = Get(gt.GetGenericArguments()[0], (PSObject)item);
                    gt.GetMethod("Add").Invoke(listObject, new object[] { element });
                }
            }

            return listObject;
        }
    }
}
