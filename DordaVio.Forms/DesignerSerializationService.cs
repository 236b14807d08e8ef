using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;

namespace DordaVio.Forms
{
    /// <summary>
    /// Serializes designer components for copy, paste and drag, through the host's
    /// ComponentSerializationService.
    /// </summary>
    public class DesignerSerializationService : IDesignerSerializationService
    {
        private readonly IServiceProvider m_host;

        public DesignerSerializationService(IServiceProvider host)
        {
            m_host = host;
        }

        public object Serialize(ICollection objects)
        {
            ComponentSerializationService service = SerializationService;
            SerializationStore store = service.CreateStore();
            using (store)
            {
                foreach (object component in objects)
                {
                    service.Serialize(store, component);
                }
            }

            return store;
        }

        public ICollection Deserialize(object serializationData)
        {
            SerializationStore store = serializationData as SerializationStore;
            return store == null ? new object[0] : SerializationService.Deserialize(store);
        }

        private ComponentSerializationService SerializationService
        {
            get { return (ComponentSerializationService)m_host.GetService(typeof(ComponentSerializationService)); }
        }
    }
}
