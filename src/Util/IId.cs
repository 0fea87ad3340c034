namespace ElraTec.Util
{
    /// <summary>
    /// 历史记录的主键
    /// </summary>
    public interface IId
    {
        int Id { get; set; }
    }
}
