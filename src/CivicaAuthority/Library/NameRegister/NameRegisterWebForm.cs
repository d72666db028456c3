/*
 * Lets a user pick a name register record in a browser web form and waits for the answer over
 * RabbitMQ. SelectAsync creates a fresh terminal id and starts the queue listener before opening
 * the browser. It then builds a form URL carrying the same id, so the service can route its reply
 * back to this caller. The first message on the bound queue completes the wait, and its body is
 * deserialised as a NameRegisterCallbackMessage.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Newtonsoft.Json;
using PriraTor.Connectors.Sdk.Core;
using System.Threading;

namespace PriraTor.Connectors.CivicaAuthority.Library.NameRegister
{
    public static class NameRegisterWebForm
    {
        /// <summary>
        /// Open the browser using the default web browser then wait for the service to send message to communicate name register details
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="site_url"></param>
        /// <param name="queue_config"></param>
        /// <param name="cancellation_token"></param>
        public static async Task<NameRegisterCallbackMessage> SelectAsync(ILogger logger, Uri site_url, RabbitMqConfiguration queue_config, CancellationToken cancellation_token)
        {
            // A new GUID in hyphenated form serves as both the routing key and the terminalNumber
            // in the URL, so each call gets its own reply.
            string terminal_id = Guid.NewGuid().ToString("D");

            // Called without awaiting: the method runs synchronously up to its await on the
            // completion source, so the queue is already bound and consuming before the browser
            // opens, and a quick reply is not lost.
            var task = WaitForMessageAsync(logger, queue_config, terminal_id, cancellation_token);
            string url = GenerateSelectFormUri(site_url, terminal_id);
            
            logger.LogDebugMessage(LogLevel.InfoNormal, "Opening web form with default program: Url=" + url);

            // Process.Start can return null when no new process is started; using accepts null, so
            // the wait still goes ahead.
            using (var process = Process.Start(url))
            {
                // Waits until a message arrives or the token is cancelled; a cancellation surfaces
                // here as a TaskCanceledException.
                string message = await task.ConfigureAwait(false);

                logger.LogDebugMessage(LogLevel.InfoDetail, "Deserialising as NameRegisterCallbackMessage model");
                return JsonConvert.DeserializeObject<NameRegisterCallbackMessage>(message);
            }
        }

        private static string GenerateSelectFormUri(Uri site_url, string terminal_id, string record_id = null)
        {
            // The query and fragment of site_url are dropped and any trailing slash is trimmed
            // before the fixed path is appended, so a base with or without a slash yields one
            // separator; a null record_id sends mainDetails.id with an empty value.
            return site_url.GetLeftPart(UriPartial.Path).TrimEnd(new[] { '/' }) + "/Nar/App/Index" +
                "?terminalNumber=" + Uri.EscapeDataString(terminal_id) +
                "&contextModule=" + Uri.EscapeDataString("NR") +
                "&contextMode=" + Uri.EscapeDataString("select") +
                "&contextaccount=" + Uri.EscapeDataString("0") +
                "&mainDetails.id=" + Uri.EscapeDataString(record_id ?? ""); // must exist
        }

        private static async Task<string> WaitForMessageAsync(ILogger logger, RabbitMqConfiguration queue_config, string terminal_id, CancellationToken cancellation_token)
        {
            TaskCompletionSource<string> tcs;
            var factory = new ConnectionFactory()
            {
                Uri = queue_config.Uri,
                UserName = queue_config.Username,
                Password = queue_config.Password,
                RequestedHeartbeat = TimeSpan.FromSeconds(60)
            };

            logger.LogDebugMessage(LogLevel.InfoNormal, $"Creating RabbitMQ connection: Uri='{queue_config.Uri}' Username='{queue_config.Username}'");

            using (var connection = factory.CreateConnection())
            {
                using (var channel = connection.CreateModel())
                {
                    logger.LogDebugMessage(LogLevel.InfoDetail, "Declaring exclusive queue");
                    // Called with no arguments, QueueDeclare gets a server-named, exclusive,
                    // auto-delete queue that goes away when this connection closes.
                    var queue = channel.QueueDeclare(); // exclusive by default

                    logger.LogDebugMessage(LogLevel.InfoNormal, $"Binding queue {queue.QueueName} to exchange '{queue_config.Exchange}' with routing key '{terminal_id}'");
                    // Only messages published with this terminal id as their routing key reach the
                    // queue, for a direct or topic exchange.
                    channel.QueueBind(queue.QueueName, queue_config.Exchange, routingKey: terminal_id);

                    // A prefetch count of 1 lets the server hand over at most one unacknowledged
                    // message at a time.
                    channel.BasicQos(0, 1, false);

                    // TaskCompletionSource will get all messages on BasicConsumer event
                    tcs = new TaskCompletionSource<string>();

                    // If cancellation comes first, the task ends cancelled, and a later message
                    // cannot change that outcome.
                    cancellation_token.Register(() => tcs.TrySetCanceled(cancellation_token));

                    var consumer = new EventingBasicConsumer(channel);

                    consumer.Received += (model, ea) =>
                    {
                        logger.LogDebugMessage(LogLevel.InfoNormal, "Consumer received a message");

                        // An empty body is decoded as an empty string.
                        string message = Encoding.UTF8.GetString(ea.Body.ToArray());

                        logger.LogDebugMessage(LogLevel.InfoDetail, "Message = " + message);

                        // send acknowledgement to RabbitMQ
                        channel.BasicAck(ea.DeliveryTag, false);

                        // return result (completes task); a task already cancelled or completed
                        // keeps its first outcome
                        tcs.TrySetResult(message);
                    };

                    logger.LogDebugMessage(LogLevel.InfoNormal, "Starting consumer");
                    // Consumes with autoAck false, so the handler acknowledges each message
                    // itself; terminal_id is the consumer tag, and the consumer is exclusive.
                    channel.BasicConsume(queue.QueueName, false, terminal_id, false, true, null, consumer);

                    // Awaiting inside both using blocks keeps the connection and channel open
                    // until a message or a cancellation ends the wait; both are disposed after
                    // that.
                    return await tcs.Task;
                }
            }
        }
    }
}
