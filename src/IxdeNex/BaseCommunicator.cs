using HslCommunication;
using HslCommunication.LogNet;
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxdeNex
{
    /// <summary>
    /// Contract shared by the Ethernet PLC communicators. Addresses pass unchanged to the driver,
    /// and failures surface as CommunicationException.
    /// </summary>
    public abstract class BaseCommunicator : IDisposable
    {
        /// <summary>
        /// Implementations log failures and write-verification traces here.
        /// </summary>
        public abstract ILogNet LogNet { get; }
        /// <summary>
        /// Identifies the device in log entries and, in the shown implementations, names the log
        /// folder.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// 是否要进行写入后读取校验
        /// </summary>
        public abstract bool IsReadAfterWrite
        {
            // When true, typed and structure writes are read back and compared up to five times.
            get;
            // Can change at runtime; the next write uses the new setting.
            set;
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public abstract bool IsConnected { get; }
        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        public abstract bool Connect();


        /// <summary>
        /// 断开连接
        /// </summary>
        /// <returns></returns>
        public abstract bool Disconnect();

        /*******************************
         *  读取接口
         ******************************/
        #region 读取
        /// <summary>
        /// 自定义读取，每次只读取固定字节数，推荐使用
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">读取长度</param>
        /// <returns></returns>
        public abstract byte[] Read(string address, int length);

        /// <summary>
        /// 读取单个值类型数据
        /// </summary>
        /// <typeparam name="T">数据类型：遵循C#数据类型</typeparam>
        /// <param name="address">起始地址</param>
        /// <returns></returns>
        public abstract T Read<T>(string address);



        /// <summary>
        /// 读取多个值类型数据，注：字符串长度：等于length参数(数组不支持)
        /// </summary>
        /// <typeparam name="T">数据类型：遵循C#数据类型</typeparam>
        /// <param name="address">起始地址</param>
        /// <param name="length">读取长度</param>
        /// <returns></returns>
        public abstract T[] Read<T>(string address, ushort length);


        /// <summary>
        /// 以对象类型的结果读取值类型数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="dataType">西门子PLC字符类型</param>
        /// <returns></returns>
        public abstract object ReadAsObj(string address, string dataType);

 

    

        #endregion



        /*******************************
         *  写入接口
         ******************************/
        #region 写入

        /// <summary>
        /// 自定义写数据,支持结构体等不定长数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="data">要写入的数据</param>
        /// <returns></returns>
        public abstract bool Write(string address, byte[] data);

     

        /// <summary>
        /// 写入单个值类型数据
        /// </summary>
        /// <typeparam name="T">数据类型：遵循C#数据类型</typeparam>
        /// <param name="address">起始地址</param>
        /// <param name="value">要写入的值</param>
        /// <returns></returns>
        public abstract bool Write<T>(string address, T value);

        /// <summary>
        /// 写入多个值类型数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="address"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public abstract bool Write<T>(string address, T[] values);

        /// <summary>
        /// 以对象类型的结果写入值类型数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="dataType">西门子PLC字符类型</param>
        /// <returns></returns>
        public abstract bool WriteObj(string address, string dataType,object value);


        #endregion


        /*******************************
         *  高级功能
         ******************************/
        #region 高级功能
        /// <summary>
        /// 等待指定 DB 块中的数据状态
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="address"></param>
        /// <param name="readInterval"></param>
        /// <param name="waitTimeout"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public abstract OperateResult<TimeSpan> Wait<T>(
      string address, int readInterval, int waitTimeout, T value)
      where T : struct;



        /// <summary>
        /// 读取自定义结构体数据
        /// </summary>
        /// <typeparam name="T">类型,继承自IDataTransfer</typeparam>
        /// <param name="address">起始地址</param>
        /// <returns></returns>
        public abstract T ReadCustomer<T>(string address) where T : IDataTransfer, new();


        /// <summary>
        /// 写入自定义结构体数据
        /// </summary>
        /// <typeparam name="T">类型,继承自IDataTransfer</typeparam>
        /// <param name="address">起始地址</param>
        /// <param name="value">要写入的值</param>
        /// <returns></returns>
        public abstract bool WriteCustomer<T>(string address, [NotNull] T value) where T : IDataTransfer, new();
        #endregion



        /// <summary>
        /// Shown implementations close the connection before releasing the driver object.
        /// </summary>
        public abstract void Dispose();

    }
}
