namespace Talnovia.ServiceModel;

//-------------------------------------
// Another simple property API to query object through an interface
//
public interface IProperties
{
    object GetProperty(object key);
    void   SetProperty(object key, object value);
    bool   HasProperty(object key);
}
