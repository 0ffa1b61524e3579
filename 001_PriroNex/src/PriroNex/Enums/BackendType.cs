/*
 * Lists rendering backend choices: Standard, OpenGL or Vulkan.
 */
namespace PriroNex
{
    public enum BackendType
    {
        Standard,
        OpenGL,
        Vulkan
    }
}
