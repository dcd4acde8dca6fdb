// Replaces the outside settings library ConfigLib: one setting of a mod's config.
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace ConfigLib
{
    public interface ISetting
    {
        /// <summary>Writes the value into the field or property of the setting's name on target; other targets are left alone.</summary>
        void AssignSettingValue(object target);
    }

    public class ConfigSetting : ISetting
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly string Code;
        public JToken Value;

        public ConfigSetting(string code, JToken value) { Code = code; Value = value; }

        public void AssignSettingValue(object target)
        {
            if (target == null) return;
            var type = target.GetType();
            if (type.GetField(Code, Members) is FieldInfo field) field.SetValue(target, Value.ToObject(field.FieldType));
            else if (type.GetProperty(Code, Members) is PropertyInfo prop && prop.CanWrite) prop.SetValue(target, Value.ToObject(prop.PropertyType));
        }
    }
}
