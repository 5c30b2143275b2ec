using System;

namespace IxdeNex
{
    /// <summary>
    /// 西门子PLC数据类型
    /// </summary>
    public class SiemensDBDataType
    {
        /// <summary>
        /// PLC数据类型名称对应的C#数据类型，不区分大小写；未定义的名称返回 TypeCode.Object
        /// </summary>
        /// <param name="dataType">西门子PLC字符类型</param>
        /// <returns></returns>
        public static TypeCode GetTypeCode(string dataType)
        {
            switch (dataType.ToLower())
            {
                case "dint":
                    return TypeCode.Int32;
                case "dw":
                    return TypeCode.UInt32;
                case "int":
                    return TypeCode.Int16;
                case "w":
                    return TypeCode.UInt16;
                case "float":
                    return TypeCode.Single;
                case "bool":
                    return TypeCode.Boolean;
                case "byte":
                    return TypeCode.Byte;
                case "string":
                    return TypeCode.String;
                case "char":
                    return TypeCode.Char;
                default:
                    return TypeCode.Object;
            }
        }
    }
}
