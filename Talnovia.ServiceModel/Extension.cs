/*
 * Binds this extension to one target of type TTarget and then lets subclasses react through
 * OnBound.
 */
using System;

namespace Talnovia.ServiceModel
{
    public class Extension<TTarget> : ServiceObject
                                    , IExtension<TTarget>
        where TTarget : class
    {
        protected TTarget _instance;

        #region IExtension

        void IExtension.Bind(object instance)
        {
            // The cast throws InvalidCastException for an object that is not a TTarget; a null
            // passes the cast and is rejected by the typed Bind.
            Bind((TTarget)instance);
        }

        #endregion

        #region IExtension<TTarget>

        public void Bind(TTarget instance)
        {
            _instance = instance ?? throw new ArgumentNullException(nameof(instance));
            OnBound();
        }

        protected virtual void OnBound()
        { }

        public TTarget Instance
        {
            get { return _instance; }
        }

        #endregion
    }
}
