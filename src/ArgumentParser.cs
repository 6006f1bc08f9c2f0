/*
 * Checks a runtime argument list against candidate type signatures and pulls typed values out of
 * it. The array overload tries each signature in order through the list overload and returns the
 * index of the first one that fits, or -1 if none does. A signature fits when the lengths agree
 * and every argument either is null in a reference-type slot or has a runtime type assignable to
 * its slot. The two extractors match only the exact runtime type, so they pass over instances of
 * derived types.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace torneTec.EIF.Tools
{
    public class ArgumentParser
    {
        public static int CheckArgumentSchema(IList args, Type[][] schemata)
        {
            int schemaNo = 0;
            foreach (IList<Type> schema in schemata)
            {
                if (CheckArgumentSchema(args, schema))
                {
                    // The first fitting signature wins, so the order of schemata sets precedence
                    // when two of them accept the same arguments.
                    return schemaNo;
                }
                schemaNo++;
            }
            return -1;
        }

        public static bool CheckArgumentSchema(IList args, IList<Type> schema)
        {
            int argno = 0;
            if (args.Count != schema.Count)
            {
                return false;
            }
            foreach (object arg in args)
            {
                if (arg != null)
                {
                    Type argType = arg.GetType();
                    Type schemType = schema[argno];
                    if ((argType != schemType) && (!schemType.IsAssignableFrom(argType)))
                    {
                        return false;
                    }
                }
                else
                {
                    Type schemType = schema[argno];
                    // A null fits only interface, pointer or class slots, so null against an int
                    // or int? slot fails the whole signature.
                    if (!(schemType.IsInterface | schemType.IsPointer | schemType.IsClass))
                    {
                        return false;
                    }
                }
                argno++;
            }
            return true;
        }

        public static T GetObjectOfType<T>(IList args)
        {
            foreach (object arg in args)
            {
                if (arg != null && arg.GetType() == typeof(T))
                {
                    return (T)arg;
                }
            }
            // With no exact type match the result is default(T), which is null for reference types
            // and zero for numeric types.
            return default(T);
        }
        public static IList<T> GetObjectsOfType<T>(IList args)
        {
            List<T> RetVal = new List<T>();
            foreach (object arg in args)
            {
                if (arg != null && arg.GetType() == typeof(T))
                {
                    RetVal.Add((T)arg);
                }
            }
            return RetVal;
        }
    }
}
