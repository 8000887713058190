// Stand-ins for the engine's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): no Java
// here, so calls answer default values (Java objects as further stand-ins), except the Android id,
// which is the device id of SystemInfo.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private readonly string m_className;

        internal AndroidJavaObject(string className)
        {
            m_className = className;
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Answer<FieldType>(fieldName, new object[0]);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>(methodName, args);
        }

        private T Answer<T>(string member, object[] args)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(m_className + "." + member);
            bool androidId = m_className == "android.provider.Settings$Secure" && member == "getString"
                && args != null && args.Length == 2 && (args[1] as string) == "android_id";
            if (androidId && typeof(T) == typeof(string))
                return (T)(object)SystemInfo.deviceUniqueIdentifier;
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
