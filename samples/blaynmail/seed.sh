#!/bin/bash
# Puts three sample contacts on the BlaynMail stand-in started by hand with BLAYNMAIL_USERS=batch:batchpass:app-key
# (see README), through its API as 003's BlaynMailIndexManager writes them (login, contact/detail/create).
set -e
url=${1:-http://127.0.0.1:8090/blaynmail}
token=$(curl -s "$url/authenticate/login" -d username=batch -d password=batchpass -d api_key=app-key | sed -n 's/.*<access_token>\(.*\)<\/access_token>.*/\1/p')
create() { curl -s "$url/contact/detail/create" -d access_token=$token --data-urlencode "c0=$1" --data-urlencode "c1=$2" --data-urlencode "c15=$3"; echo; }
create 青空商事 山田太郎 taro@example.com
create 青空商事 鈴木花子 hanako@example.com
create 緑化学 佐藤一郎 ichiro@example.com
