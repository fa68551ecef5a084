namespace Worm.Ui.Core
{
    /// <summary>
    /// Szablon zapisany w bazie: nazwa, rodzaj i priorytet
    /// </summary>
    public abstract class TemplateBase<T> : PermittedObject<T> where T : TemplateBase<T>, new()
    {
        [DbField(100, FieldFlags.Index)]
        public string Name { get; set; }

        [DbField]
        public TemplateType Type { get; set; }

        [DbField]
        public int Priority { get; set; }

        public override int PermissionId => UiHelper.GetUniquePermitionId(Name);

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Wspólna tabela szablonów użytkownika (widoki, grupy i pozycje menu), rozróżnianych kolumną Type
    /// </summary>
    public static class UserTemplate
    {
    }
}
