/// <summary>
/// An entry of the book's "page_flows" list; nothing reads its content.
/// </summary>
public class PageFlow {
}
