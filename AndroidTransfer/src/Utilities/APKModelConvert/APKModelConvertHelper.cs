/*
 * Converts source-side records into the HTTP transfer models: a message thread with its messages
 * into an HttpThreadsEntity, a contact into an HttpContactModel, and a call history entry into an
 * HttpCallLogModel. Every method is static and shares no state, so calls are independent and may
 * come in any order. Message conversion is the involved path. Each message becomes either a plain
 * SMS-style item (body plus one address) or an MMS-style item. An MMS-style item holds a SMIL
 * layout part, text parts and attachment parts. Timestamps are moved from a 2001-based epoch to a
 * 1970-based one on the way.
 */
using AdHttpCommLibrary.Model;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.SysLog;

namespace AndroidTransfer.Utilities.APKModelConvert
{
	public class APKModelConvertHelper
	{
		/// <summary>
		/// Builds one thread from smsIOSModel and converts each message in MsgModelList in order. A
		/// message that throws is logged and left out, and the remaining messages are still
		/// converted.
		/// </summary>
		public static HttpThreadsEntity ConvertToMessage(SMSChatModel smsIOSModel)
		{
			HttpThreadsEntity httpThreadsEntity = new HttpThreadsEntity
			{
				type = 0,
				threadsname = smsIOSModel.ContactName
			};
			if (httpThreadsEntity.recipients == null)
			{
				httpThreadsEntity.recipients = new List<string>();
			}
			// AddressList is read outside the per-message try block, so it must be non-null or the
			// whole call throws. When it is empty, HandleId becomes the only recipient.
			if (smsIOSModel.AddressList.Count > 0)
			{
				foreach (string address in smsIOSModel.AddressList)
				{
					httpThreadsEntity.recipients.Add(address);
				}
			}
			else
			{
				httpThreadsEntity.recipients.Add(smsIOSModel.HandleId);
			}
			if (httpThreadsEntity.smsList == null)
			{
				httpThreadsEntity.smsList = new List<HttpSMSModel>();
			}
			httpThreadsEntity.isHeadImage = false;
			// LastMsgDate goes through a DateTime into a 1970-based stamp, which is then scaled by
			// 1000.
			httpThreadsEntity.date = CommonTool.Get1970TimeStampFromDate(CommonTool.GetDateTimeFromTimeStamp2001(smsIOSModel.LastMsgDate)) * 1000L;
			if (smsIOSModel.MsgModelList != null && smsIOSModel.MsgModelList.Count > 0)
			{
				foreach (MessageModel msgModel in smsIOSModel.MsgModelList)
				{
					// Each item is added to smsList only as the last step of this block, so an
					// exception anywhere inside drops just that message.
					try
					{
						HttpSMSModel item = new HttpSMSModel();
						if (msgModel.IsFromMe == 1)
						{
							item.type = 2;
							item.status = -1;
						}
						else
						{
							item.type = 1;
							item.status = 0;
						}
						item.read = 1;
						// A message becomes MMS-style if it has attachments or the thread has more
						// than one recipient. Otherwise it takes the plain SMS branch at the
						// bottom.
						if ((msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0) || httpThreadsEntity.recipients.Count > 1)
						{
							if (item.partList == null)
							{
								item.partList = new List<HttpPartModel>();
							}
							if (item.addrList == null)
							{
								item.addrList = new List<HttpAddressModel>();
							}
							// Every MMS-style item carries exactly these two address entries: the
							// literal token and the thread's HandleId.
							item.addrList.Add(new HttpAddressModel
							{
								charset = 106,
								type = 137,
								address = "insert-address-token"
							});
							item.addrList.Add(new HttpAddressModel
							{
								charset = 106,
								type = 151,
								address = smsIOSModel.HandleId
							});
							item.m_cls = "personal";
							item.ct_t = "application/vnd.wap.multipart.related";
							item.sub_cs = 0;
							item.v = 18;
							item.pri = 129;
							item.smsType = 1;
							// Unlike the SMS-style branches, this date is not multiplied by 1000.
							item.date = CommonTool.Get1970TimeStampFromDate(CommonTool.GetDateTimeFromTimeStamp2001(msgModel.MsgDate));
							int partCount = 1;
							if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
							{
								// Text that is exactly the object replacement character U+FFFC is
								// treated as a pure attachment message. Only the first attachment
								// and its first detail shape the parts here. A null MsgText throws
								// and drops the message through the catch below.
								if (msgModel.MsgText.Equals("\ufffc"))
								{
									if (msgModel.AttachmentList[0].AttachDetailList != null && msgModel.AttachmentList[0].AttachDetailList.Count > 0)
									{
										string attachmentName = "";
										// TransferName wins when set. Otherwise the first detail's
										// FileName names the media in the SMIL layout.
										attachmentName = ((!string.IsNullOrEmpty(msgModel.AttachmentList[0].TransferName)) ? msgModel.AttachmentList[0].TransferName : msgModel.AttachmentList[0].AttachDetailList[0].FileName);
										bool addSmilPart = true;
										string mediaPar = "";
										// Attachment types not listed leave mediaPar empty, so the
										// SMIL part is added with an empty body.
										switch (msgModel.AttachmentList[0].AttachDetailList[0].AttachmentMenu)
										{
										case AttachmentType.Image:
											mediaPar = string.Format("<par dur=\"5000ms\"><img src=\"{0}\" region=\"Image\" /></par>", attachmentName);
											break;
										case AttachmentType.Video:
											mediaPar = string.Format("<par dur=\"4099ms\"><video src=\"{0}\" region=\"Image\" dur=\"4099ms\"/></par>", attachmentName);
											break;
										case AttachmentType.Audio:
											mediaPar = string.Format("<par dur=\"5016ms\"><audio src=\"{0}\" dur=\"5016ms\" /></par>", attachmentName);
											break;
										// A vCard switches the item to multipart mixed, adds an
										// empty text part and suppresses the SMIL part.
										case AttachmentType.VCard:
											item.ct_t = "application/vnd.wap.multipart.mixed";
											addSmilPart = false;
											item.partList.Add(new HttpPartModel
											{
												seq = 0,
												ct = "text/plain",
												chset = 106,
												cid = "",
												cl = null,
												text = "",
												_data = null
											});
											break;
										case AttachmentType.WebUrl:
											item.ct_t = "application/vnd.wap.multipart.mixed";
											addSmilPart = false;
											break;
										}
										if (addSmilPart)
										{
											item.partList.Add(CreateCommonImgPart(mediaPar));
										}
										partCount++;
									}
								}
								else if (msgModel.MsgText.Contains("\ufffc"))
								{
									// Text mixed with U+FFFC placeholders. The pieces between
									// placeholders become separate text parts, and all text and
									// media entries share one SMIL part.
									bool addSmilPart = true;
									System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
									string[] textSegments = msgModel.MsgText.Split(new char[]{ '\ufffc' }, StringSplitOptions.RemoveEmptyEntries);
									if (textSegments != null && textSegments.Count() > 0)
									{
										string textNamePrefix = "text00000";
										int textNumber = 0;
										for (int i = 0; i < textSegments.Length; i++)
										{
											textNumber++;
											// Numbering starts at 1, so the first segment is
											// text000001.txt and the second text000002.txt. These
											// match the literal name used in the no-placeholder
											// branch.
											string textFileName = textNamePrefix + textNumber + ".txt";
											string textPar = "";
											textPar = string.Format("<par dur=\"5000ms\"><text src=\"{0}\" region=\"Text\" /></par>", textFileName);
											stringBuilder.Append(textPar);
										}
									}
									// Media entries are appended after all text entries in the
									// SMIL body, not interleaved with the text in its original
									// order.
									if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
									{
										foreach (AttachmentModel attachment in msgModel.AttachmentList)
										{
											if (attachment.AttachDetailList != null)
											{
												if (attachment.AttachDetailList.Count > 0)
												{
													string attachmentName = "";
													attachmentName = ((!string.IsNullOrEmpty(attachment.TransferName)) ? attachment.TransferName : attachment.AttachDetailList[0].FileName);
													string mediaPar = "";
													if (attachment.AttachDetailList[0].AttachmentMenu == AttachmentType.Image)
													{
														mediaPar = string.Format("<par dur=\"5000ms\"><img src=\"{0}\" region=\"Image\" /></par>", attachmentName);
													}
													else if (attachment.AttachDetailList[0].AttachmentMenu == AttachmentType.Video)
													{
														mediaPar = string.Format("<par dur=\"4099ms\"><video src=\"{0}\" region=\"Image\" dur=\"4099ms\"/></par>", attachmentName);
													}
													else if (attachment.AttachDetailList[0].AttachmentMenu == AttachmentType.Audio)
													{
														mediaPar = string.Format("<par dur=\"5016ms\"><audio src=\"{0}\" dur=\"5016ms\" /></par>", attachmentName);
													}
													else if (attachment.AttachDetailList[0].AttachmentMenu == AttachmentType.VCard)
													{
														item.ct_t = "application/vnd.wap.multipart.mixed";
														// Once a vCard or web URL attachment is seen, addSmilPart
														// stays false for the rest of the loop. Later media
														// are then left out of the layout, and no SMIL or
														// text parts are added below.
														addSmilPart = false;
														item.partList.Add(new HttpPartModel
														{
															seq = 0,
															ct = "text/plain",
															chset = 106,
															cid = "",
															cl = null,
															text = "",
															_data = null
														});
													}
													else if (attachment.AttachDetailList[0].AttachmentMenu == AttachmentType.WebUrl)
													{
														item.ct_t = "application/vnd.wap.multipart.mixed";
														addSmilPart = false;
													}
													if (addSmilPart)
													{
														stringBuilder.Append(mediaPar);
													}
												}
											}
										}
									}
									// When no vCard or web URL was seen, the SMIL part is added
									// first and then one text/plain part per segment, in segment
									// order.
									if (addSmilPart)
									{
										item.partList.Add(CreateCommonImgPart(stringBuilder.ToString()));
										partCount++;
										if (textSegments != null && textSegments.Count() > 0)
										{
											for (int j = 0; j < textSegments.Length; j++)
											{
												if (!string.IsNullOrEmpty(textSegments[j]))
												{
													item.partList.Add(new HttpPartModel
													{
														seq = 0,
														ct = "text/plain",
														chset = 106,
														cid = "",
														cl = null,
														text = textSegments[j],
														_data = null
													});
													partCount++;
												}
											}
										}
									}
								}
								else
								{
									// Attachments exist but the text has no placeholder. The whole
									// MsgText goes into a single text part, referenced by one SMIL
									// entry.
									item.partList.Add(CreateCommonImgPart(string.Format("<par dur=\"5000ms\"><text src=\"{0}\" region=\"Text\" /></par>", "text000001.txt")));
									item.partList.Add(new HttpPartModel
									{
										seq = 0,
										ct = "text/plain",
										chset = 106,
										cid = "",
										cl = null,
										text = msgModel.MsgText,
										_data = null
									});
									partCount++;
									item.m_size = 0L;
								}
							}
							else if (!string.IsNullOrEmpty(msgModel.MsgText))
							{
								// No attachments here, so this is a text message in a
								// multi-recipient thread. It gets SMS-style fields, but the MMS
								// header values set above, such as addrList and ct_t, stay on the
								// item.
								item.body = msgModel.MsgText;
								if (httpThreadsEntity.recipients != null && httpThreadsEntity.recipients.Count > 0)
								{
									item.address = httpThreadsEntity.recipients[0];
								}
								item.pri = 0;
								item.smsType = 0;
								item.m_size = 0L;
								item.sub_cs = 0;
								item.v = 0;
								item.date = CommonTool.Get1970TimeStampFromDate(CommonTool.GetDateTimeFromTimeStamp2001(msgModel.MsgDate)) * 1000;
							}
							// Each detail of each attachment is processed after the SMIL and text
							// parts, so attachment parts always come last in partList.
							if (msgModel.AttachmentList != null && msgModel.AttachmentList.Count > 0)
							{
								foreach (AttachmentModel attachment2 in msgModel.AttachmentList)
								{
									if (attachment2.AttachDetailList != null && attachment2.AttachDetailList.Count > 0)
									{
										foreach (AttachDetailModel attachDetailModel in attachment2.AttachDetailList)
										{
											HttpPartModel httpPartModel = new HttpPartModel();
											httpPartModel.seq = 0;
											httpPartModel.text = "";
											httpPartModel._data = null;
											if (attachDetailModel.AttachmentMenu == AttachmentType.WebUrl)
											{
												httpPartModel.chset = 106;
												// The cached file is read line by line until a line
												// equal to END:VCARD or end of file. The body
												// becomes the first later line containing "http",
												// cut from that point. The first line read is not
												// itself tested. No part is added for a web URL.
												using (StreamReader streamReader = new StreamReader(attachDetailModel.AttCachePath))
												{
													string line = streamReader.ReadLine();
													while (line != null && !(line == "END:VCARD"))
													{
														line = streamReader.ReadLine();
														if (!string.IsNullOrEmpty(line) && line.Contains("http"))
														{
															item.body = line.Substring(line.IndexOf("http"));
															break;
														}
													}
												}
												// A web URL turns the item back into SMS-style
												// fields with a millisecond date, even though
												// partList and the MMS headers remain.
												item.m_size = 0L;
												if (httpThreadsEntity.recipients != null && httpThreadsEntity.recipients.Count > 0)
												{
													item.address = httpThreadsEntity.recipients[0];
												}
												item.pri = 0;
												item.smsType = 0;
												item.m_size = 0L;
												item.sub_cs = 0;
												item.v = 0;
												item.date = CommonTool.Get1970TimeStampFromDate(CommonTool.GetDateTimeFromTimeStamp2001(msgModel.MsgDate)) * 1000;
											}
											else
											{
												if (attachDetailModel.AttachmentMenu == AttachmentType.VCard)
												{
													httpPartModel.ct = "text/x-vCard";
												}
												else
												{
													// The major type keeps the slash: MimeType
													// "image/jpeg" with TransferName "IMG_1.png" gives
													// ct "image/png". With no slash, IndexOf returns -1,
													// the prefix is empty and ct is just the extension.
													string majorType = attachment2.MimeType.Substring(0, attachment2.MimeType.IndexOf("/") + 1);
													if (!string.IsNullOrEmpty(attachment2.TransferName))
													{
														httpPartModel.ct = majorType + Path.GetExtension(attachment2.TransferName).Replace(".", "");
													}
													else
													{
														httpPartModel.ct = majorType + Path.GetExtension(attachDetailModel.FileName).Replace(".", "");
													}
												}
												httpPartModel.chset = 0;
												if (!string.IsNullOrEmpty(attachment2.TransferName))
												{
													// The content id wraps the file name without
													// extension, so "IMG_1.png" gives cid "<IMG_1>" and
													// cl "IMG_1.png".
													httpPartModel.cid = "<" + Path.GetFileNameWithoutExtension(attachment2.TransferName) + ">";
													httpPartModel.cl = attachment2.TransferName;
												}
												else
												{
													httpPartModel.cid = "<" + Path.GetFileNameWithoutExtension(attachDetailModel.FileName) + ">";
													httpPartModel.cl = attachDetailModel.FileName;
												}
												// The part's name points at the backed-up file path.
												// Its content is not loaded here.
												httpPartModel.name = attachDetailModel.BackUpFilePath;
												// m_size accumulates the FileSize of every non-URL
												// detail, starting from whatever earlier branches
												// set.
												item.m_size += attachDetailModel.FileSize;
												item.partList.Add(httpPartModel);
												partCount++;
											}
										}
									}
								}
							}
							httpThreadsEntity.smsList.Add(item);
						}
						else
						{
							// Plain SMS: the body is the raw text, the address is the first
							// recipient, and the date is scaled to the 1000 factor like the thread
							// date.
							item.body = msgModel.MsgText;
							if (httpThreadsEntity.recipients != null && httpThreadsEntity.recipients.Count > 0)
							{
								item.address = httpThreadsEntity.recipients[0];
							}
							item.pri = 0;
							item.smsType = 0;
							item.m_size = 0L;
							item.sub_cs = 0;
							item.v = 0;
							item.date = CommonTool.Get1970TimeStampFromDate(CommonTool.GetDateTimeFromTimeStamp2001(msgModel.MsgDate)) * 1000;
							httpThreadsEntity.smsList.Add(item);
						}
					}
					catch (Exception ex)
					{
						// Only the message text and stack trace are logged. The failing message is
						// skipped without rethrowing.
						LogMessager.WriteInfo(string.Format("Message:{0},Stack:{1}", ex.Message, ex.StackTrace));
					}
				}
			}
			// The count reflects only messages that converted successfully, not the size of
			// MsgModelList.
			httpThreadsEntity.message_count = httpThreadsEntity.smsList.Count();
			httpThreadsEntity.snippet = "";
			return httpThreadsEntity;
		}

		/// <summary>
		/// Wraps the given par fragments in a fixed SMIL document with one "Image" region. The
		/// result is always seq -1, content type application/smil and location smil.xml. An empty
		/// argument yields a SMIL body with no entries.
		/// </summary>
		private static HttpPartModel CreateCommonImgPart(string partImgName)
		{
			return new HttpPartModel
			{
				seq = -1,
				ct = "application/smil",
				chset = 0,
				cid = "<smil>",
				cl = "smil.xml",
				text = string.Format("<smil><head><layout><root-layout/><region id=\"Image\" fit=\"meet\" top=\"0\" left=\"0\" height=\"100 % \" width=\"100 % \"/></layout></head><body>{0}</body></smil>", partImgName),
				_data = null
			};
		}

		/// <summary>
		/// Copies the name, photo, detail lists and company fields of a contact.
		/// </summary>
		public static HttpContactModel ConvertToContact(ContactDALModel model)
		{
			HttpContactModel httpContactModel = new HttpContactModel();
			// displayname stays null when FirstName is null or empty. No other name fields are
			// used.
			if (!string.IsNullOrEmpty(model.FirstName))
			{
				httpContactModel.displayname = new HttpStringValues();
				httpContactModel.displayname.value = model.FirstName;
			}
			httpContactModel.contactPhoto = model.Image;
			if (model.ContactDetailList != null && model.ContactDetailList.Count > 0)
			{
				foreach (ContactDetailModel contactDetailModel in model.ContactDetailList)
				{
					// Each list is created on its first matching detail, so types with no details
					// leave their list null. Content types not listed here are dropped. All
					// entries get labletype "0" and isdelete false.
					switch (contactDetailModel.ContentType)
					{
					case ContactContentType.PhoneNumber:
						if (httpContactModel.phoneData == null)
						{
							httpContactModel.phoneData = new List<HttpLableValues>();
						}
						httpContactModel.phoneData.Add(new HttpLableValues
						{
							isdelete = false,
							labletype = "0",
							lable = contactDetailModel.Label,
							value = contactDetailModel.Value
						});
						break;
					case ContactContentType.Url:
						if (httpContactModel.websiteData == null)
						{
							httpContactModel.websiteData = new List<HttpStringValues>();
						}
						httpContactModel.websiteData.Add(new HttpStringValues
						{
							isdelete = false,
							value = contactDetailModel.Value
						});
						break;
					case ContactContentType.Email:
						if (httpContactModel.emailData == null)
						{
							httpContactModel.emailData = new List<HttpLableValues>();
						}
						httpContactModel.emailData.Add(new HttpLableValues
						{
							isdelete = false,
							labletype = "0",
							lable = contactDetailModel.Label,
							value = contactDetailModel.Value
						});
						break;
					case ContactContentType.Address:
						if (httpContactModel.addressData == null)
						{
							httpContactModel.addressData = new List<HttpLableValues>();
						}
						httpContactModel.addressData.Add(new HttpLableValues
						{
							isdelete = false,
							labletype = "0",
							lable = contactDetailModel.Label,
							value = contactDetailModel.Value
						});
						break;
					case ContactContentType.IM:
						if (httpContactModel.imData == null)
						{
							httpContactModel.imData = new List<HttpLableValues>();
						}
						httpContactModel.imData.Add(new HttpLableValues
						{
							isdelete = false,
							labletype = "0",
							lable = contactDetailModel.Label,
							value = contactDetailModel.Value
						});
						break;
					case ContactContentType.RelatedName:
						if (httpContactModel.relationData == null)
						{
							httpContactModel.relationData = new List<HttpLableValues>();
						}
						httpContactModel.relationData.Add(new HttpLableValues
						{
							isdelete = false,
							labletype = "0",
							lable = contactDetailModel.Label,
							value = contactDetailModel.Value
						});
						break;
					case ContactContentType.Date:
						if (httpContactModel.eventData == null)
						{
							httpContactModel.eventData = new List<HttpLableValues>();
						}
						httpContactModel.eventData.Add(new HttpLableValues
						{
							isdelete = false,
							labletype = "0",
							lable = contactDetailModel.Label,
							value = contactDetailModel.Value
						});
						break;
					}
				}
			}
			// Note, company name and job are always created, even when the source values are null.
			// The job is taken from Organization, not from a job-title field.
			httpContactModel.note = new HttpStringValues();
			httpContactModel.note.value = model.Note;
			httpContactModel.companyName = new HttpStringValues();
			httpContactModel.companyName.value = model.Company;
			httpContactModel.companyJob = new HttpStringValues();
			httpContactModel.companyJob.value = model.Organization;
			return httpContactModel;
		}

		/// <summary>
		/// Maps one call record. The duration is copied as text, and the date and call type are
		/// translated into string codes.
		/// </summary>
		public static HttpCallLogModel ConvertToCallLog(CallHistoryModel dalCallModel, Version iosVersion)
		{
			HttpCallLogModel httpCallLogModel = new HttpCallLogModel();
			httpCallLogModel.number = dalCallModel.Address;
			httpCallLogModel.duration = dalCallModel.Duration.ToString();
			// When iosVersion is null the comparison is false, so the 2001-based conversion is
			// used. Only a known major version of 7 or lower treats Date as 1970-based.
			if (iosVersion?.Major <= 7)
			{
				httpCallLogModel.Date = CommonTool.GetMiliTimeFromStamp1970(dalCallModel.Date).ToString();
			}
			else
			{
				httpCallLogModel.Date = CommonTool.GetMiliFromTimeStamp2001To1970(dalCallModel.Date).ToString();
			}
			httpCallLogModel.type = "1";
			// Incoming, missed, disconnected and rejected all give "5". Outgoing gives "1",
			// answered "2", and blocked or screened "4". Any other flag falls through to "10", so
			// the "1" set above is always overwritten.
			if (dalCallModel.CallingType == CallingFlags.Incoming || dalCallModel.CallingType == CallingFlags.Missed || dalCallModel.CallingType == CallingFlags.Disconnected || dalCallModel.CallingType == CallingFlags.Rejected)
			{
				httpCallLogModel.type = "5";
			}
			else if (dalCallModel.CallingType == CallingFlags.OutGoing)
			{
				httpCallLogModel.type = "1";
			}
			else if (dalCallModel.CallingType == CallingFlags.Answered)
			{
				httpCallLogModel.type = "2";
			}
			else if (dalCallModel.CallingType == CallingFlags.Blocked || dalCallModel.CallingType == CallingFlags.Screened)
			{
				httpCallLogModel.type = "4";
			}
			else
			{
				httpCallLogModel.type = "10";
			}
			return httpCallLogModel;
		}
	}
}
