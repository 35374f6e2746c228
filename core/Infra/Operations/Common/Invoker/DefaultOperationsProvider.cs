/*
 * Resolves an operation name to a type implementing IOperation, caches that lookup, and builds an
 * instance by reflection from the caller's JSON parameters. Construction tries three constructor
 * shapes in a fixed order: one taking JsonParameters, one taking IOperationInput with the
 * parameters wrapped in an OperationInput, and then a parameterless one. GetOperationInvokeCtors
 * uses the same order but returns the constructor instead of invoking it. Create is the interface
 * entry point: it looks up the type and then constructs it.
 */
using System;
using System.Reflection;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using System.Collections.Generic;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    public class DefaultOperationsProvider : IOperationsProvider
    {
        /// <summary>
        /// Keys compare case-insensitively, so "Deploy" and "deploy" share one cached type. Only
        /// successful lookups are stored, so a name that does not resolve is looked up again on
        /// every call.
        /// </summary>
        private readonly Dictionary<string, Type> _opTypeCache = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private Type GetOpType(string opName)
        {
            if (!_opTypeCache.ContainsKey(opName))
            {
                Type type = Infra.Common.Utils.GetTypeFromName(opName, typeof(IOperation), "Operations");
                if( type == null )
                {
                    return null;
                }
                _opTypeCache.Add(opName, type);
            }
            return _opTypeCache[opName];
        }
        private IOperation GetOp(string opName, JsonParameters input)
        {
            Type type = GetOpType(opName);

            if (type == null)
            {
                // Reached when GetOpType found no type for the name.
                throw new Exception(string.Format("Operation: '{0}' implementation type not found. Try giving full type name and assembly qualifier of a type implenting '{1}'", opName, typeof(IOperation).FullName));
            }
            return GetOperation(input, type);
        }

        public static IOperation GetOperation(JsonParameters input, Type type)
        {
            // This shape is checked first, so a type that has both a JsonParameters constructor
            // and a parameterless one is always built through the JsonParameters one.
            ConstructorInfo ctrInfo = type.GetConstructor(new[] { typeof(JsonParameters) });
            if (ctrInfo != null)
            {
                return (IOperation)ctrInfo.Invoke(new object[] { input });
            }
            else
            {
                ctrInfo = type.GetConstructor(new[] { typeof(IOperationInput) });
                if (ctrInfo != null)
                {
                    var operationInput = new OperationInput { InputParameters = input };
                    return (IOperation)ctrInfo.Invoke(new object[] { operationInput });
                }
                else
                {
                    ctrInfo = type.GetConstructor(new Type[] { });
                    if (ctrInfo != null)
                    {
                        return (IOperation)ctrInfo.Invoke(new object[] { });
                    }
                    else
                        throw new Exception(string.Format("Operation: '{0}' does not have a ctor that has any valid ctors.", type.Name));
                }
            }
        }


        public static ConstructorInfo GetOperationInvokeCtors(Type type)
        {
            ConstructorInfo ctrInfo = type.GetConstructor(new[] { typeof(JsonParameters) });
            if (ctrInfo != null)
            {
                return ctrInfo;
            }
            else
            {
                ctrInfo = type.GetConstructor(new[] { typeof(IOperationInput) });
                if (ctrInfo != null)
                {
                    return ctrInfo;
                }
                else
                {
                    ctrInfo = type.GetConstructor(new Type[] { });
                    // Returns null when none of the three shapes exists, whereas GetOperation
                    // throws in that case.
                    return ctrInfo;
                }
            }
        }


        public IOperation Create(string operationName, JsonParameters inputParameters)
        {
            return GetOp(operationName, inputParameters);
        }
    }
}
