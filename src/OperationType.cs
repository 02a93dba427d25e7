namespace PhoneAttributionDist
{
    /// <summary>
    /// 导出区分方式
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// 归属地区分导出
        /// </summary>
        pro,
        /// <summary>
        /// 运营商区分导出
        /// </summary>
        att,
        /// <summary>
        /// 双重区分导出
        /// </summary>
        dou
    }
}
