/*
 * Plain id-and-text pair used for pick lists.
 */
namespace TALVITIA.Models
{
    /// <summary>
    /// 选择框的一项：编号和显示文本
    /// </summary>
    public class Item
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
