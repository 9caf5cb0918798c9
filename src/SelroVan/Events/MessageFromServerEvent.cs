using UnityEngine;
using SelroVan.Events;

using TDictOfKeysInt = System.Collections.Generic.Dictionary<int, PhotonHashtable>;
using TDictOfKeysVal = System.Collections.Generic.Dictionary<PhotonDataType, PhotonHashtable>;
using TDictOfKeysObj = System.Collections.Generic.Dictionary<object, PhotonHashtable>;
using TDictOfReply = System.Collections.Generic.Dictionary<PhotonReply, PhotonHashtable>;

using System.Collections.Generic;
using SelroVan.Interface.Network;
using SelroVan.GameData;
using SelroVan.Gamemodes;

// Для сериализации событий сервера в отправляемые в Photon хешмапы пакеты.

namespace SelroVan.Events{
	public class MessageFromServerEvent : AbstractEvent {		
		
		[DataAttribute(code = 0)]
		public MessageType messageType; 
		
		[DataAttribute(code = 1)]
		public int data;
		
		[DataAttribute(code = 2, isOptional = true)]
		public string systemMessage;
		
		public enum MessageType {
			ServerMaintenance,
			SystemMessage
		}
		
		public MessageFromServerEvent() : base(EventId.MessageFromServer) {}
		
		
	}
	
}
