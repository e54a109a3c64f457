/*
 * One menu entry: type, names, icon, URL, sort order, authority, parent link, forbid and audit
 * fields, group info, and two nullable flags.
 */
namespace MIROVIA.Services.YN.Model
{
    /// <summary>
    /// 菜单（T_BD_MENU）
    /// </summary>
    public class MenuModel
    {
        /// <summary>
        /// Id is the key field, marked through the Field attribute.
        /// </summary>
        [Field(PKField = true)]
        public long? Id { get; set; }
        public string MENUTYPE { get; set; }
        public string MENUNAME { get; set; }
        public string MenuEnName { get; set; }
        public string ICON { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// SORTORDER is nullable, and no ordering is applied in this class.
        /// </summary>
        public int? SORTORDER { get; set; }
        public string AUTHORITY { get; set; }
        public long? PARENTID { get; set; }
        public string FORBIDSTATUS { get; set; }
        public long? FORBIDDERID { get; set; }
        public string FORBIDDATE { get; set; }
        public long? MODIFIERID { get; set; }
        public string MODIFYDATE { get; set; }
        public long? CREATERID { get; set; }
        public string CREATEDATE { get; set; }
        public long? MenuGroupId { get; set; }
        public string MenuGroupName { get; set; }
        public string MenuGroupEnName { get; set; }
        /// <summary>
        /// Checked and IsShortcut are nullable bools, so each has three states: true, false or
        /// unset.
        /// </summary>
        public bool? Checked { get; set; }
        public bool? IsShortcut { get; set; }
    }
}
