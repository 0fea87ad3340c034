namespace ElraTec.Util
{
    /// <summary>
    /// 转换状态，成员名即列表中显示的文字
    /// </summary>
    public enum State
    {
        未转换,
        上传中,
        转换中,
        转换成功,
        转换失败
    }
}
