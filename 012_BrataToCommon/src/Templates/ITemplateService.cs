namespace BrataTo.Common.Templates
{
    /// <summary>Inserts a requirement template at the selection of one host window.</summary>
    public interface ITemplateService
    {
        void AddTemplate(Template template);
    }
}
