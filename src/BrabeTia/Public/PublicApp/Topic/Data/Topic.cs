/*
 * Serves topic URLs inside the public layout by rendering the parent namespace's Topic component
 * and passing it the route's key and name.
 */
using BrabeTia.Public.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BrabeTia.Public.PublicApp.Topic.Data
{
    [Route("/public/topic/")]
    [Route("/public/topic/{TopicKey:int}/{TopicName}")]
    [Layout(typeof(PublicLayout))]
    public class Topic : ComponentBase
    {
        /// <summary>
        /// The bare route supplies neither value, so the key stays 0 and the name null.
        /// </summary>
        [Parameter] public int TopicKey { get; set; } = 0;
        [Parameter] public string TopicName { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Fixed sequence numbers let the renderer diff this frame across renders.
            builder.OpenComponent<global::BrabeTia.Public.PublicApp.Topic.Topic>(0);
            builder.AddAttribute(1, nameof(TopicKey), TopicKey);
            builder.AddAttribute(2, nameof(TopicName), TopicName);
            builder.CloseComponent();
        }
    }
}
