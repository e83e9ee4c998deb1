/*
 * Defines an empty ABP module that adds no services and declares no dependencies.
 */
using Volo.Abp.Modularity;

namespace IxvoLio.Shared.Hosting.Microservices;

public class IxvoLioSharedHostingMicroservicesModule : AbpModule { }
