namespace SolmeTix.Extended.Android { 
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
    }
}
