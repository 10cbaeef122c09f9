/*
 * Carries an object to bind, a domain and an async flag; ObjectToBind is a field and the rest are
 * properties.
 */
namespace CommonContracts
{
    internal struct InjectArgs
    {
        public object ObjectToBind;
        public bool IsAsync { get; set; }
        public string Domain { get; set; }
    }
}
