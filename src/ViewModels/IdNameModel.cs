/*
 * Plain holder pairing an integer id with an optional name.
 */
namespace CalriTia.ViewModels {
    public class IdNameModel {
        public int Id { get; set; }
        public string? Name { get; set; }
    }
}
