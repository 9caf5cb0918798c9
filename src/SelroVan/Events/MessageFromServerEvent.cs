/*
 * Declares an event sent from the server, with a message type, an int and a text field tagged with
 * data codes 0–2 for the serializer.
 */
using UnityEngine;
using SelroVan.Events;


using System.Collections.Generic;
using SelroVan.GameData;

// Для сериализации событий сервера в отправляемые в Photon хешмапы пакеты.

namespace SelroVan.Events{
	public class MessageFromServerEvent : AbstractEvent {		
		
		[DataAttribute(code = 0)]
		public MessageType messageType; 
		
		[DataAttribute(code = 1)]
		public int data;
		
		/// <summary>
		/// The only field marked optional, so a packet may leave this key out; type and data are
		/// always expected.
		/// </summary>
		[DataAttribute(code = 2, isOptional = true)]
		public string systemMessage;
		
		public enum MessageType {
			ServerMaintenance,
			SystemMessage
		}
		
		public MessageFromServerEvent() : base(EventId.MessageFromServer) {}
		
		
	}
	
}
