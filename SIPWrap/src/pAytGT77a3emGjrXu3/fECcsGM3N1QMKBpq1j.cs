/*
 * Binds static delegate fields to methods by metadata token at run time, using reflection. The
 * static constructor stores the declaring assembly's manifest module in ManifestModule.
 * iQ1xlj003kEuf then resolves a type from that module and fills each of its public fields with a
 * delegate built from a method resolved through the field's own token. The small wrappers pass
 * each reflection call through a non-inlined method that takes object arguments.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace pAytGT77a3emGjrXu3
{
    internal partial class fECcsGM3N1QMKBpq1j
    {
        internal delegate void vBYRQv0lTwBICn6AjS(object o);

        internal static object ManifestModule;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void iQ1xlj003kEuf(int typemdt)
        {
            // 33554432 is 0x02000000, the type-definition token prefix, so typemdt is a row
            // number; for example, typemdt 5 resolves token 0x02000005.
            Type type = ResolveType(ManifestModule, 33554432 + typemdt);
            FieldInfo[] fields = type.GetFields();
            for (int index = 0; index < fields.Length; index++)
            {
                FieldInfo field = fields[index];
                // 100663296 is 0x06000000; added to a field token such as 0x04000007 it gives
                // 0x0A000007, a member-reference token with the same row number.
                MethodInfo method = (MethodInfo)ResolveMethod(ManifestModule, GetMetadataToken(field) + 100663296);
                // The resolved type is both the delegate type and the owner of the fields, and
                // SetValue gets a null target, so the fields must be static.
                SetFieldValue(field, null, (MulticastDelegate)CreateDelegate(type, method));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type ResolveType(object o, int s)
        {
            return ((Module)o).ResolveType(s);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMetadataToken(object o)
        {
            return ((MemberInfo)o).MetadataToken;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ResolveMethod(object o, int s)
        {
            return ((Module)o).ResolveMethod(s);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDelegate(Type o, object s)
        {
            return Delegate.CreateDelegate(o, (MethodInfo)s);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFieldValue(object o, object s, object t)
        {
            ((FieldInfo)o).SetValue(s, t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            mkdRdOyO0OMFHT0ChH.GZkgHpDInKpMOZ01My.sgUxlj0zQECw6();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromHandle(RuntimeTypeHandle o)
        {
            return Type.GetTypeFromHandle(o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetManifestModule(object o)
        {
            return ((Assembly)o).ManifestModule;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public fECcsGM3N1QMKBpq1j()
        {
            InitializeRuntime();
            VCSYRV6pE2gFC10AHKn(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static fECcsGM3N1QMKBpq1j()
        {
            InitializeRuntime();
            ManifestModule = GetManifestModule(GetTypeFromHandle(typeof(fECcsGM3N1QMKBpq1j).TypeHandle).Assembly);
        }
    }
}
